/*
 * Shows coins and planchets on a stand with six inventory slots. Only the first UsableSlots of
 * them, a count looked up per stand type on the block, can hold items. The selection box the
 * player targets, minus a per-type offset, gives the slot to put into or take from, one item at a
 * time. Each slot item is drawn at the centre of its selection box, turned with the stand's mesh
 * angle. A coin whose coin type is not yet known subscribes to a mod-wide load event for a redraw,
 * and these subscriptions are tracked per slot and removed when the block unloads or is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Coinage.Blocks;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Items;
using Coinage.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Coinage.BlockEntities;

internal class BEDisplayStand : BlockEntityDisplay
{
    public const string Identifier = "bedisplaystand";

    private MeshData _mesh;
    private readonly InventoryGeneric _inv;
    private BEBehaviorShapeMaterialFromAttributes _smfaBehavior;
    /// <summary>
    /// Keyed by slot index, and each value removes the coin-type handler subscribed for that slot,
    /// so a slot holds at most one pending subscription.
    /// </summary>
    private readonly Dictionary<int, Action> _coinTypeUnsubscribers = new Dictionary<int, Action>();

    public override InventoryBase Inventory
    {
        get { return _inv; }
    }

    public override string InventoryClassName { get { return "coinstand"; } }
    public override string AttributeTransformCode => "onCoinstandTransform";

    /// <summary>
    /// Reads 0 without the shape-material behavior, but the setter needs the behavior to be
    /// present.
    /// </summary>
    public float MeshAngleRad
    {
        get => _smfaBehavior?.MeshAngleY ?? 0;
        set => _smfaBehavior.MeshAngleY = value;
    }

    public string Type => _smfaBehavior?.Type;
    public string Material => _smfaBehavior?.Material;
    /// <summary>
    /// The per-type count of slots that accept items; it is 0 for a missing block or an unknown
    /// type.
    /// </summary>
    public int UsableSlots
    {
        get
        {
            var block = Block as BlockDisplayStand;
            if (block == null || Type == null)
            {
                return 0;
            }

            return block.UsableSlotsByType.TryGetValue(Type, out var result) ? result : 0;
        }
    }

    /// <summary>
    /// The number of leading selection boxes that are not item slots. With an offset of 1, box
    /// index 3 maps to slot 2.
    /// </summary>
    private int SelBoxOffset
    {
        get
        {
            var block = Block as BlockDisplayStand;
            if (block == null || Type == null)
            {
                return 0;
            }

            return block.SelectionBoxOffsetsByType.TryGetValue(Type, out var result) ? result : 0;
        }
    }
    
    private Cuboidf[] SelBoxes
    {
        get
        {
            var block = Block as BlockDisplayStand;
            if (block == null || Type == null)
            {
                return Array.Empty<Cuboidf>();
            }

            return block.SelectionBoxesByType.TryGetValue(Type, out var result) ? result : Array.Empty<Cuboidf>();
        }
    }

    public BEDisplayStand() : base()
    {
        // All six slots always exist, and Init caps those the type does not use.
        _inv = new InventoryGeneric(6, "coinstand-0", null, null);
    }

    private void Init()
    {
        if (Api == null || Type == null)
        {
            return;
        }

        if (Block is not BlockDisplayStand block)
        {
            return;
        }
        
        // An unknown type is replaced by the first entry the dictionary yields.
        if (!block.UsableSlotsByType.ContainsKey(Type))
        {
            _smfaBehavior.Type = block.UsableSlotsByType.First().Key;
        }
        
        if (Api.Side == EnumAppSide.Client)
        {
            // Only the client builds the stand mesh.
            _mesh = block.GetOrCreateMesh(Type, Material);
        }
        
        for (var i = 0; i < Inventory.Count; i++)
        {
            // Slots from UsableSlots upward are capped, so with UsableSlots 3 slots 0 to 2 stay
            // open and slots 3 to 5 are capped at zero.
            if (i >= UsableSlots)
            {
                Inventory[i].MaxSlotStackSize = 0;
            }
        }
    }

    public override void Initialize(ICoreAPI api)
    {
        // The behavior is fetched before base initialization so that Type, Material and
        // MeshAngleRad read it instead of falling back to null and 0.
        _smfaBehavior = GetBehavior<BEBehaviorShapeMaterialFromAttributes>();
        
        base.Initialize(api);

        // Init runs once the type is known and no mesh has been built yet.
        if (_mesh == null && Type != null)
        {
            Init();
        }
    }

    protected override MeshData getOrCreateMesh(ItemStack stack, int index)
    {
        var result = base.getOrCreateMesh(stack, index);
        
        // Any earlier handler for this slot is removed first, so a redrawn slot does not pile up
        // subscriptions.
        if (_coinTypeUnsubscribers.TryGetValue(index, out var previousUnsubscribe))
        {
            previousUnsubscribe();
            _coinTypeUnsubscribers.Remove(index);
        }
        
        // Only coins whose coin type is not loaded yet get a handler, since the others already
        // have their final look.
        if (stack.Collectible is ItemCoin && ItemCoin.GetCoinType(stack) == null)
        {
            void OnCoinTypeLoaded(CoinType coinType)
            {
                if (stack != null)
                {
                    // On a matching id the handler drops the cached mesh, redraws and unsubscribes
                    // itself. Other coin types leave it subscribed.
                    if (coinType.Id == ItemCoin.GetCoinTypeId(stack))
                    {
                        MeshCache.Remove(getMeshCacheKey(stack));
                        RedrawAfterReceivingTreeAttributes(Api.World);
                        CoinageModSystem.StaticSelf.OnCoinTypeLoaded -= OnCoinTypeLoaded;
                    }
                }
            }
            var coinage = CoinageModSystem.StaticSelf;
            coinage.OnCoinTypeLoaded += OnCoinTypeLoaded;
            // The stored closure captures this mod system instance, so unsubscribing later removes
            // the handler from the same event it was added to.
            _coinTypeUnsubscribers[index] = () => coinage.OnCoinTypeLoaded -= OnCoinTypeLoaded;
        }

        return result;
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        UnsubscribeCoinTypeHandlers();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        UnsubscribeCoinTypeHandlers();
    }

    private void UnsubscribeCoinTypeHandlers()
    {
        foreach (var unsubscribe in _coinTypeUnsubscribers.Values)
        {
            unsubscribe();
        }
        _coinTypeUnsubscribers.Clear();
    }

    internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        var activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

        var isCoinOrPlanchet = activeHotbarSlot.Itemstack?.Collectible is ItemCoin or ItemPlanchet;
        // An empty hand or any other item switches to taking from the targeted slot.
        if (activeHotbarSlot.Empty || !isCoinOrPlanchet)
        {
            if (TryTake(byPlayer, blockSel))
            {
                return true;
            }
            return false;
        }
        
        if (isCoinOrPlanchet)
        {
            var sound = activeHotbarSlot.Itemstack?.Block?.Sounds?.Place;
            if (TryPut(activeHotbarSlot, blockSel))
            {
                // If the held stack has no block place sound, the default build sound is used.
                Api.World.PlaySoundAt(sound ?? new AssetLocation("game", "sounds/player/build"), byPlayer.Entity, byPlayer, true, 16);
                var index = blockSel.SelectionBoxIndex - SelBoxOffset;
                Api.World.Logger.Audit("{0} Put 1x {1} into DisplayStand slotid {2} at {3}.",
                    byPlayer.PlayerName,
                    _inv[index].Itemstack.Collectible.Code,
                    index,
                    Pos);
                return true;
            }
        }

        return false;
    }

    private bool TryPut(ItemSlot slot, BlockSelection blockSel)
    {
        // The selection box index is turned into a slot index, and boxes outside the six slots or
        // past UsableSlots are refused.
        var index = blockSel.SelectionBoxIndex - SelBoxOffset;
        if (index < 0 || index >= _inv.Count)
        {
            return false;
        }
        
        if (index >= UsableSlots)
        {
            return false;
        }
        
        for (int i = 0; i < _inv.Count; i++)
        {
            // The search wraps around from the targeted slot. With six slots and index 4 it checks
            // 4, 5, 0, 1, 2, 3.
            var j = (index + i) % _inv.Count;
            if (_inv[j].Empty)
            {
                var targetStackSize = 1;
                var actualStackSize = slot.TryPutInto(Api.World, _inv[j], targetStackSize);

                MarkDirty();
                
                // The first empty slot ends the search, and the result says whether the one item
                // actually moved.
                return actualStackSize > 0;
            }
        }

        return false;
    }

    private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        var index = blockSel.SelectionBoxIndex - SelBoxOffset;
        if (index < 0 || index >= _inv.Count)
        {
            return false;
        }

        if (!_inv[index].Empty)
        {
            // Takes a single item even when the slot holds more.
            var stack = _inv[index].TakeOut(1);
            if (byPlayer.InventoryManager.TryGiveItemstack(stack, slotNotifyEffect: false))
            {
                var sound = stack.Block?.Sounds?.Place;
                Api.World.PlaySoundAt(sound ?? new AssetLocation("game", "sounds/player/build"), byPlayer.Entity, byPlayer, true, 16);
            }
            Api.World.Logger.Audit("{0} Took 1x {1} from DisplayStand slotid {2} at {3}.",
                byPlayer.PlayerName,
                stack.Collectible.Code,
                index,
                Pos);

            // Whatever the player's inventory did not accept is spawned as an item entity at the
            // block.
            if (stack.StackSize > 0)
            {
                Api.World.SpawnItemEntity(stack, Pos);
            }
            MarkDirty();
            return true;
        }

        return false;
    }
    
    protected override float[][] genTransformationMatrices()
    {
        tfMatrices = new float[Inventory.Count][];

        // Offset boxes are skipped so slot 0 lines up with the first slot box. Slots without a box
        // keep a null matrix.
        var actualSelBoxes = SelBoxes.Skip(SelBoxOffset).ToArray();
        
        for (var slotId = 0; slotId < Inventory.Count && slotId < actualSelBoxes.Length; slotId++)
        {
            var selBox = actualSelBoxes[slotId];

            // The item sits at the horizontal centre and bottom of its box. A box spanning X 0.2
            // to 0.4 gives x = 0.3.
            var x = (selBox.X1 + selBox.X2) / 2;
            var y = selBox.Y1;
            var z = (selBox.Z1 + selBox.Z2) / 2;

            var vec = new Vec3f(x, y, z);
            // The box centre is first turned about the origin by the mesh angle. The matrix below
            // then also turns the item about the block centre (0.5, 0, 0.5) so it faces the same
            // way.
            vec = new Matrixf().RotateY(MeshAngleRad).TransformVector(vec.ToVec4f(0.0f)).XYZ;

            tfMatrices[slotId] = new Matrixf()
                .Identity()
                .Translate(vec.X, vec.Y, vec.Z)
                .Translate(0.5f, 0, 0.5f)
                .RotateY(MeshAngleRad)
                .Translate(-0.5f, 0, -0.5f)
                .Values;
        }
        
        return tfMatrices;
    }
    
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);

        // Redraws after every sync so that changed slots and angles show on the client.
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (forPlayer.CurrentBlockSelection == null)
        {
            return;
        }
        
        // Outside the slot boxes the info shows the stand's material and usable slot count instead
        // of a slot's contents.
        var index = forPlayer.CurrentBlockSelection.SelectionBoxIndex - SelBoxOffset;
        if (index < 0 || index >= _inv.Count)
        {
            if (Type != null && Material != null)
            {
                sb.AppendLine(LangUtils.Get("material-{0}", Lang.Get("game:material-" + Material)));
                sb.AppendLine(LangUtils.Get("storage-slots-{0}", UsableSlots));
            }
            return;
        }
        
        var slot = _inv[index];
        if (slot.Empty)
        {
            sb.AppendLine(Lang.Get("game:Empty"));
            return;
        }

        sb.AppendLine(slot.Itemstack.GetName());
    }
}
