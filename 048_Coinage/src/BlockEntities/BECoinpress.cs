/*
 * Keeps the press state (screwed, network control, animation) in the block entity and syncs it
 * through tree attributes. Player clicks reach OnInteract, which routes by selection box either to
 * the screw or to hand swaps with the two slots. Screw packets from clients and calls from the
 * network both end in RecieveClientPacket, which on the server either strikes a coin or releases
 * the screw. On the client, a planchet renderer redraws whenever a slot changes or synced state
 * arrives, and it is disposed together with the block.
 */
using System.Text;
using Coinage.BlockEntityRenderers;
using Coinage.Classes.Enums;
using Coinage.Extensions;
using Coinage.Items;
using Coinage.Packets;
using Coinage.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Coinage.BlockEntities;

/// <summary>
/// Coin press: a planchet slot and a trussell slot. Screwing the press down strikes one planchet into a coin of the trussell's
/// coin type; it has to be unscrewed before the next strike. A player turns the screw by hand unless an autofeeder's mechanical
/// network drives it (<see cref="IsControlledByNetwork"/>), which sends the same packets (1002 screw, 1003 unscrew, 1004 pause).
/// </summary>
internal class BECoinpress : BlockEntityContainer
{
    public const string Identifier = "becoinpress";
    public const int PacketScrew = 1002;
    public const int PacketUnscrew = 1003;
    public const int PacketPause = 1004;

    private readonly InventoryGeneric _inventory = new(2, null, null);
    private CoinpressPlanchetRenderer _planchetRenderer;

    public override InventoryBase Inventory => _inventory;
    public override string InventoryClassName => "coinpress";

    public ItemSlot PlanchetSlot => _inventory[0];
    public ItemSlot TrussellSlot => _inventory[1];

    /// <summary>
    /// This flag is stored and synced. While it is set, hand turning and client screw packets are
    /// refused.
    /// </summary>
    public bool IsControlledByNetwork { get; set; }
    public bool IsScrewed { get; private set; }
    public bool AnimationActive { get; private set; }
    public float AnimationSpeed { get; private set; }

    /// <summary>
    /// This is null when the trussell slot is empty; CanScrew requires it to be non-null.
    /// </summary>
    private long? TrussellCoinType => TrussellSlot.Empty ? null : ItemCoin.GetCoinTypeId(TrussellSlot.Itemstack);

    public bool CanScrew => !IsScrewed && !PlanchetSlot.Empty && PlanchetSlot.Itemstack.Collectible is ItemPlanchet && TrussellCoinType != null;
    public bool CanUnscrew => IsScrewed;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        if (api is ICoreClientAPI capi)
        {
            // Only the client renders. On the server the renderer stays null, which the later
            // null-conditional calls rely on.
            _planchetRenderer = new CoinpressPlanchetRenderer(capi, PlanchetSlot, Pos);
            Inventory.SlotModified += _ => _planchetRenderer.UpdateMeshes();
        }
    }

    /// <summary>
    /// A right click on one section of the press: the screw turns it (by hand only), the stamp takes or gives the trussell, the
    /// planchet section takes or gives planchets.
    /// </summary>
    public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        var handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        switch ((CoinpressSection)blockSel.SelectionBoxIndex)
        {
            case CoinpressSection.Screw:
                // The client returns true for a hand-turned press and false under network control.
                // The server turns the screw only by hand.
                if (IsControlledByNetwork || Api.IsClientSide()) return !IsControlledByNetwork;
                // A screwed press is unscrewed and any other press is screwed; only the screw
                // action starts the animation.
                var packetId = CanUnscrew ? PacketUnscrew : PacketScrew;
                RecieveClientPacket(byPlayer, packetId, new CoinpressAnimPacket { AnimationActive = packetId == PacketScrew, AnimationSpeed = 1f });
                return true;
            case CoinpressSection.Stamp:
                return SwapWithHand(byPlayer, handSlot, TrussellSlot, s => s.Collectible is ItemTrussell);
            case CoinpressSection.Planchets:
                return SwapWithHand(byPlayer, handSlot, PlanchetSlot, s => s.Collectible is ItemPlanchet);
            default:
                return false;
        }
    }

    private bool SwapWithHand(IPlayer byPlayer, ItemSlot handSlot, ItemSlot slot, System.Func<ItemStack, bool> fits)
    {
        // Both slots are locked while the press is screwed.
        if (IsScrewed) return false;
        // The client only reports success; the server moves the items and syncs them.
        if (Api.IsClientSide()) return true;

        if (!handSlot.Empty && fits(handSlot.Itemstack))
        {
            // The whole hand stack is offered, and the click fails if none of it fits.
            if (handSlot.TryPutInto(Api.World, slot, handSlot.StackSize) == 0) return false;
        }
        else if (!slot.Empty)
        {
            // Otherwise the slot's whole stack is handed back toward the player, with the block's
            // top centre as the drop point.
            slot.TryPutIntoOrDrop(byPlayer.GetBestSuitedInventorySlot(_inventory, slot), Api.World, Pos.ToVec3d().Add(0.5, 1, 0.5), quantity: slot.StackSize);
        }
        else return false;

        handSlot.MarkDirty();
        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// Runs a screw (1002), unscrew (1003) or pause (1004) of the press, from a player's client or, with a null player, from the
    /// autofeeder. A screw that finds the press able to strike mints one coin.
    /// </summary>
    public void RecieveClientPacket(IPlayer player, int packetId, CoinpressAnimPacket packet)
    {
        // The animation fields follow the packet on both sides. A pause packet (1004) changes only
        // these fields.
        AnimationActive = packet.AnimationActive;
        AnimationSpeed = packet.AnimationSpeed;

        if (Api.IsServerSide())
        {
            // A screw that cannot strike still sets the animation but leaves the press unscrewed.
            // An unscrew needs no check.
            if (packetId == PacketScrew && CanScrew) Strike(player);
            else if (packetId == PacketUnscrew) IsScrewed = false;
        }

        MarkDirty(true);
    }

    public override void OnReceivedClientPacket(IPlayer fromPlayer, int packetid, byte[] data)
    {
        // Ids 1002 to 1004 from clients are honoured only when the network does not drive the
        // press; rejected ids fall through to the base handler.
        if (packetid >= PacketScrew && packetid <= PacketPause && !IsControlledByNetwork)
        {
            RecieveClientPacket(fromPlayer, packetid, SerializerUtil.Deserialize<CoinpressAnimPacket>(data));
            return;
        }

        base.OnReceivedClientPacket(fromPlayer, packetid, data);
    }

    private void Strike(IPlayer byPlayer)
    {
        var planchet = PlanchetSlot.Itemstack;
        // The coin item's code is the planchet's code with its first dash-separated part replaced
        // by coin. If no such item exists, the strike does nothing.
        var coinItem = Api.World.GetItem(planchet.Item.CodeWithPart("coin", 0));
        if (coinItem == null) return;

        var coin = new ItemStack(coinItem, 1);
        // The value is present because Strike runs only after CanScrew has passed.
        coin.Attributes.SetLong("coinType", TrussellCoinType.Value);
        PlanchetSlot.TakeOut(1);
        PlanchetSlot.MarkDirty();
        // When the autofeeder drives the press, the player is null, so the damage is dealt with no
        // entity.
        TrussellSlot.Itemstack.Collectible.DamageItem(Api.World, byPlayer?.Entity, TrussellSlot, 1);
        // Further strikes are blocked until an unscrew packet arrives.
        IsScrewed = true;

        Api.World.SpawnItemEntity(coin, Pos.ToVec3d().Add(0.5, 0.5, 0.5), new Vec3d(0, 0.05, 0));
        Api.World.PlaySoundAt(new AssetLocation("sounds/effect/anvilhit1"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 32f, 0.75f);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        tree.SetBool("screwed", IsScrewed);
        tree.SetBool("networkControlled", IsControlledByNetwork);
        tree.SetBool("animActive", AnimationActive);
        tree.SetFloat("animSpeed", AnimationSpeed);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        IsScrewed = tree.GetBool("screwed");
        IsControlledByNetwork = tree.GetBool("networkControlled");
        AnimationActive = tree.GetBool("animActive");
        AnimationSpeed = tree.GetFloat("animSpeed");
        // Refreshes the planchet mesh on the client when synced contents arrive.
        _planchetRenderer?.UpdateMeshes();
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // Shows the planchet count or a missing notice, then the trussell name if one is present;
        // the base info is not added.
        if (PlanchetSlot.Empty) dsc.AppendLine(LangUtils.Get("missing-planchets"));
        else dsc.AppendLine(LangUtils.Get("contents-count", PlanchetSlot.StackSize, PlanchetSlot.Itemstack.GetName()));
        if (!TrussellSlot.Empty) dsc.AppendLine(TrussellSlot.Itemstack.GetName());
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        // The renderer is disposed on removal and on unload alike.
        _planchetRenderer?.Dispose();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        _planchetRenderer?.Dispose();
    }
}
