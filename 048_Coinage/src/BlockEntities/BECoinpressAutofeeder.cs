/*
 * Feeds planchets from a one-slot store into the coinpress on the neighbouring block and drives
 * that press's animation while a mechanical power network is connected. The press is found from
 * the block's "side" variant, and a connect or disconnect from the power behavior switches the
 * press between network and manual control. On the server, a once-a-second tick schedules at most
 * one delayed callback at a time: it unscrews the press when it can, and otherwise inserts a
 * planchet and restarts the stamping animation. On the client, belt and gear meshes are tesselated
 * once per facing and cached, and two renderers draw the wheel and the stored planchets.
 */
using System.Text;
using Coinage.BlockEntityRenderers;
using Coinage.Blocks;
using Coinage.Extensions;
using Coinage.Items;
using Coinage.Packets;
using Coinage.Systems;
using Coinage.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace Coinage.BlockEntities;

internal class BECoinpressAutofeeder : BlockEntityContainer
{
    public const string Identifier = "bepressautofeed";

    /// <summary>
    /// Holds exactly one slot, and slot 0 is the planchet store that both the press feed and the
    /// planchet renderer read.
    /// </summary>
    private readonly InventoryGeneric _inventory;
    private BlockCoinpressAutofeeder _ownBlock;
    private ICoreClientAPI _capi;
    private long _tickListenerId;
    /// <summary>
    /// Zero means no unscrew or feed callback is pending; while it is nonzero the tick does nothing, so
    /// only one such callback is scheduled at a time.
    /// </summary>
    private long _stampCallbackId;
    /// <summary>
    /// Guards against repeated connect events, and the tick does nothing while it is false, so
    /// feeding only happens on a powered network.
    /// </summary>
    private bool connected;

    private AutofeederWheelRenderer wheelRenderer;
    private AutofeederPlanchetRenderer planchetRenderer;
    private BEBehaviorMPConsumer MechPowerConsumer;

    private CoinageMeshCacheSystem meshCacheSystem;
    private MeshData _meshGears;
    private MeshData _meshBelts;

    /// <summary>
    /// The press on the block opposite the "side" facing, or null when none is there; it is
    /// refreshed by CheckForAdjacentCoinpress.
    /// </summary>
    public BECoinpress Coinpress;
    public override InventoryBase Inventory => _inventory;
    private ItemSlot PlanchetSlot => _inventory[0];
    public override string InventoryClassName => "coinpressautofeeder";

    public BECoinpressAutofeeder()
    {
        _inventory = new InventoryGeneric(1);
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        _ownBlock = Block as BlockCoinpressAutofeeder;
        _capi = api as ICoreClientAPI;

        meshCacheSystem = api.ModLoader.GetModSystem<CoinageMeshCacheSystem>();

        // This runs before the client and server set-up, so Coinpress is already known when a
        // network connection marks it as network controlled.
        CheckForAdjacentCoinpress(api);

        if (api.IsClientSide())
        {
            var shape = Shape.TryGet(api, "coinage:shapes/block/autofeeder/belts.json");
            // The key includes the facing because the mesh is baked with the block's Y rotation,
            // so "autofeeder-belts-north" and "autofeeder-belts-east" are cached as separate
            // meshes.
            var cacheKey = "autofeeder-belts-" + _ownBlock.Variant["side"];
            if (!meshCacheSystem.TryGetMesh(cacheKey, out _meshBelts))
            {
                _capi.Tesselator.TesselateShape(_ownBlock, shape, out _meshBelts, 
                    new Vec3f(0, _ownBlock.Shape.rotateY, 0));
                meshCacheSystem.SetMesh(cacheKey, _meshBelts);
            }

            var shapeG = Shape.TryGet(api, "coinage:shapes/block/autofeeder/gears.json");
            var cacheKeyG = "autofeeder-gears-" + _ownBlock.Variant["side"];
            if (!meshCacheSystem.TryGetMesh(cacheKeyG, out _meshGears))
            {
                _capi.Tesselator.TesselateShape(_ownBlock, shapeG, out _meshGears, 
                    new Vec3f(0, _ownBlock.Shape.rotateY, 0));
                meshCacheSystem.SetMesh(cacheKeyG, _meshGears);
            }

            // The renderer gets the power consumer behavior resolved earlier in CreateBehaviors.
            wheelRenderer = new AutofeederWheelRenderer(api as ICoreClientAPI, Pos, _meshGears, MechPowerConsumer);
            planchetRenderer = new AutofeederPlanchetRenderer(_capi, PlanchetSlot, Pos);

            // Both a slot change and a dirty mark rebuild the planchet meshes, so the drawn stack
            // follows the slot's contents.
            Inventory.SlotModified += _ =>
            {
                planchetRenderer.UpdateMeshes();
            };
            PlanchetSlot.MarkedDirty += () =>
            {
                planchetRenderer.UpdateMeshes();
                return false;
            };
        }
        
        if (api.IsServerSide())
        {
            // The tick is registered here even before any connection; AnimationTick itself returns
            // early until connected is set.
            _tickListenerId = api.Event.RegisterGameTickListener(AnimationTick, 1000);
        }
    }

    public void CheckForAdjacentCoinpress(ICoreAPI api = null)
    {
        if (api == null)
        {
            api = Api;
        }

        var blockS = _ownBlock.Variant["side"];
        // For example, side "east" looks one block to the west for the press.
        var adjacentPos = Pos.Copy().Offset(BlockFacing.FromCode(blockS).Opposite);
        var press = api.World.BlockAccessor.GetBlockEntity<BECoinpress>(adjacentPos);
        
        // This is assigned even when null, so a press that is gone clears the reference.
        Coinpress = press;
    }
    
    public override void CreateBehaviors(Block block, IWorldAccessor worldForResolve)
    {
        base.CreateBehaviors(block, worldForResolve);

        MechPowerConsumer = GetBehavior<BEBehaviorMPConsumer>();
        if (MechPowerConsumer != null)
        {
            // Both handlers are wired only when the block actually has a mechanical power consumer
            // behavior.
            MechPowerConsumer.OnConnected = () => { HandleNetworkConnected(); };
            MechPowerConsumer.OnDisconnected = HandleNetworkDisconnected;
        }
    }

    private void HandleNetworkConnected(ICoreAPI api = null)
    {
        if (api == null)
        {
            api = Api;
        }

        // A second connect does nothing until a disconnect resets the flag, so the press is not
        // re-marked and no second tick is registered.
        if (connected) return;
        connected = true;
        
        if (Coinpress != null)
        {
            Coinpress.IsControlledByNetwork = true;
            Coinpress.MarkDirty();
        }

        // A new listener is only registered when a disconnect has cleared the id to 0, which keeps
        // the one from Initialize from being duplicated.
        if (Api != null && Api.IsServerSide() && _tickListenerId == 0)
        {
            _tickListenerId = api.Event.RegisterGameTickListener(AnimationTick, 1000);
        }
    }
    private void HandleNetworkDisconnected()
    {
        if (Coinpress != null)
        {
            Coinpress.IsControlledByNetwork = false;
            Coinpress.MarkDirty();
        }
        
        // Server order: stop the tick, cancel any pending unscrew or feed callback, then freeze
        // the press animation at speed 0.
        if (Api.IsServerSide())
        {
            Api.Event.UnregisterGameTickListener(_tickListenerId);
            _tickListenerId = 0;
            UnregisterStampCallback();
            PauseCoinpress();
        }

        connected = false;
    }

    private void AnimationTick(float dt)
    {
        if (!connected || Coinpress == null) return;
        if (_stampCallbackId != 0)
        {
            return;
        }

        // When the press can unscrew, it waits 3250 to 3749 ms (Rand.Next excludes its upper
        // bound) before unscrewing. Otherwise it feeds and restarts after 1500 ms if the press can
        // screw, or at once if it cannot.
        if (Coinpress.CanUnscrew)
        {
            _stampCallbackId = Api.Event.RegisterCallback( _ =>
            {
                UnscrewCoinpress();
                // Clearing the id inside the callback lets the next one-second tick schedule the
                // following step, so one cycle lasts the delay plus up to one tick.
                UnregisterStampCallback();
            }, 3500 + Api.World.Rand.Next(-250, 250));
        }
        else
        {
            // This callback id is stored, so it can be cancelled on disconnect or unload.
            _stampCallbackId = Api.Event.RegisterCallback(_ =>
            {
                InsertPlanchetIntoPress();
                StartOrUpdateCoinpress();
                UnregisterStampCallback();
            }, Coinpress.CanScrew ? 1500 : 0);
        }
    }

    private void StartOrUpdateCoinpress()
    {
        
        // Hands the press the same animation packet a client would send, with a null player. The
        // speed follows the network, for example TrueSpeed 0.5 gives speed 1.
        Coinpress?.RecieveClientPacket(null, 1002, new CoinpressAnimPacket
        {
            AnimationActive = true,
            AnimationSpeed = 2f * MechPowerConsumer.TrueSpeed,
        });
    }

    private void PauseCoinpress()
    {
        // The animation stays active but at speed 0, so the press holds its current pose instead
        // of resetting.
        Coinpress?.RecieveClientPacket(null, 1004, new CoinpressAnimPacket
        {
            AnimationActive = true,
            AnimationSpeed = 0
        });
    }
    private void UnscrewCoinpress()
    {
        // The unscrew runs at a fixed speed of 1.5, whatever the network speed is.
        Coinpress?.RecieveClientPacket(null, 1003, new CoinpressAnimPacket
        {
            AnimationActive = false,
            AnimationSpeed = 1.5f
        });
    }
    
    /// <summary>
    /// Server only. It moves planchets only into an empty press slot and returns true only when at
    /// least one item actually moved, marking both blocks dirty for sync.
    /// </summary>
    private bool InsertPlanchetIntoPress()
    {
        if (Api.IsClientSide()) return false;
        if (Coinpress == null || PlanchetSlot.Empty || !Coinpress.PlanchetSlot.Empty) return false;

        if (PlanchetSlot.TryPutInto(Api.World, Coinpress.PlanchetSlot) > 0)
        {
            MarkDirty();
            Coinpress.MarkDirty();
            return true;
        }

        return false;
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        var b = base.OnTesselation(mesher, tessThreadTesselator);
        // Belts are only added to the chunk mesh while a press is attached and the base
        // tesselation returned false.
        if (Coinpress != null && !b)
        {
            mesher.AddMeshData(_meshBelts);
        }
        return false;
    }

    /// <summary>
    /// With a full slot, a matching stack in hand is added to it, and any other hand empties the
    /// slot to the player. With an empty slot, only a planchet in hand is accepted.
    /// </summary>
    public bool OnBlockInteractStart(IPlayer player)
    {
        var handSlot = player.InventoryManager.ActiveHotbarSlot;
        var handStack = handSlot.Itemstack;
            
        if (!PlanchetSlot.Empty)
        {
            if (handStack?.Collectible?.Id == PlanchetSlot.Itemstack.Collectible.Id)
            {
                handSlot.TryPutInto(Api.World, PlanchetSlot, handStack.StackSize);
            }
            else
            {
                var targetSlot = player.GetBestSuitedInventorySlot(_inventory, PlanchetSlot);
                // Whatever does not fit in the chosen player slot is dropped at the block's
                // position.
                PlanchetSlot.TryPutIntoOrDrop(targetSlot, Api.World, Pos.ToVec3d(), quantity: PlanchetSlot.StackSize);
            }
            
            MarkDirty();
                
            return true;
        }
            
        if (handStack?.Collectible is ItemPlanchet)
        {
            handSlot.TryPutInto(Api.World, PlanchetSlot, handStack.StackSize);
            MarkDirty();
            return true;
        }

        return false;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // The builder is cleared first, so only this block's own lines are shown.
        dsc.Clear();

        if (!PlanchetSlot.Empty)
        {
            dsc.AppendLine(LangUtils.Get("contents-count",
                PlanchetSlot.Itemstack.StackSize, 
                PlanchetSlot.Itemstack.Collectible.GetHeldItemName(PlanchetSlot.Itemstack)));
        }
        else
        {
            dsc.AppendLine(LangUtils.Get("missing-planchets"));
        }

        // Creative players also get a debug line with the detected press position and this block's
        // facing.
        if (forPlayer.WorldData.CurrentGameMode == EnumGameMode.Creative && Coinpress != null)
        {
            dsc.AppendLine($"coinpress detected at {Coinpress.Pos.ToLocalPosition(_capi)}. Self is {_ownBlock.Variant["side"]}");
        }
    }

    /// <summary>
    /// Unloading stops the tick and any pending callback but leaves the press as it is, unlike
    /// removal, which pauses it.
    /// </summary>
    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        wheelRenderer?.Dispose();
        planchetRenderer?.Dispose();
        Api.Event.UnregisterGameTickListener(_tickListenerId);
        _tickListenerId = 0;
        UnregisterStampCallback();
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        wheelRenderer?.Dispose();
        planchetRenderer?.Dispose();
        Api.Event.UnregisterGameTickListener(_tickListenerId);
        UnregisterStampCallback();
        PauseCoinpress();
    }

    private void UnregisterStampCallback()
    {
        // Resetting to 0 is what lets AnimationTick treat no callback as pending.
        Api.Event.UnregisterCallback(_stampCallbackId);
        _stampCallbackId = 0;
    }
}
