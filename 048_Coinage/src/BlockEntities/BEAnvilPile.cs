/*
 * Runs the block entity for a pile that holds an anvil die in one slot and a planchet or trussell
 * in the other, and mints coins when a player hammers it. A server-side right-click opens the
 * inventory and sends an open packet, and the client answers by building a GuiAnvilPile dialog.
 * Each accepted hammer step on the server does one of two things, using the coin type of the
 * trussell held in the left hand. It either spawns one coin of that type or stamps that type onto
 * an untyped trussell lying in the pile. It then damages the anvil, the held trussell and the
 * hammer by one. Server-side changes to the anvil slot mark the entity dirty, so clients
 * re-tesselate the anvil mesh.
 */
using Coinage.Extensions;
using Coinage.Gui;
using Coinage.Inventory;
using Coinage.Items;
using Coinage.Util;

using System;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Coinage.BlockEntities
{
    internal class BEAnvilPile : BlockEntityOpenableContainer
    {
        public const string Identifier = "bepile";

        /// <summary>
        /// Time of the last accepted hammer step, kept for this block entity and not per player. It
        /// starts at construction time, so a strike within one cooldown of creation is rejected.
        /// </summary>
        private DateTime _lastHit = DateTime.UtcNow;

        public override InventoryBase Inventory => _inventory;

        /// <summary>
        /// Created with null ids; LateInitialize in Initialize gives it its real id and api.
        /// </summary>
        private readonly InventoryAnvilPile _inventory;
        private GuiAnvilPile? _dialog;
        private MeshData? _meshWithAnvil;

        internal ItemSlot AnvilSlot => _inventory.AnvilSlot;
        internal ItemSlot PlanchetSlot => _inventory.PlanchetSlot;

        /// <summary>
        /// HasPlanchet and HasTrussell read the same slot and are told apart only by the item's
        /// class.
        /// </summary>
        internal bool HasAnvil => !AnvilSlot.Empty && AnvilSlot.Itemstack?.Collectible is ItemAnvilDie;
        internal bool HasPlanchet => !PlanchetSlot.Empty && PlanchetSlot.Itemstack?.Collectible is ItemPlanchet;
        internal bool HasTrussell => !PlanchetSlot.Empty && PlanchetSlot.Itemstack?.Collectible is ItemTrussell;

        /// <summary>
        /// Anvil state last seen by OnSlotModified, used to tell a placement (which plays a sound)
        /// from a removal.
        /// </summary>
        private bool HadAnvil;

        private bool CanMakeCoin => HasAnvil && HasPlanchet;
        /// <summary>
        /// The trussell in the pile must not have a coin type yet, so an already typed trussell is
        /// never stamped again.
        /// </summary>
        private bool CanMakeTrussell => HasAnvil && HasTrussell && ItemCoin.GetCoinTypeId(PlanchetSlot.Itemstack) is null;

        public override string InventoryClassName => nameof(InventoryAnvilPile);

        public BEAnvilPile() : base()
        {
            _inventory = new InventoryAnvilPile(null, null);
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The id embeds the position, e.g. "bepile-10/64/-3", so each pile keeps its own
            // inventory.
            _inventory.LateInitialize($"{Identifier}-{Pos.X}/{Pos.Y}/{Pos.Z}", api);

            if (api.IsServerSide())
            {
                // Only the server listens for slot changes; clients learn of them through
                // MarkDirty.
                _inventory.SlotModified += OnSlotModified;
            }

            if (api.IsClientSide())
            {
                Block? bl = api.World.BlockAccessor.GetBlock(Pos);
                if (bl.BlockId != 0)
                {
                    // Builds the anvil shape path from the block's base shape, e.g. "block/pile"
                    // becomes "shapes/block/pile-complete.json".
                    AssetLocation shapeLocWith = bl.Shape.Base.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce("-complete.json");
                    ((ICoreClientAPI)Api).Tesselator.TesselateShape(base.Block, Api.Assets.TryGet(shapeLocWith, true).ToObject<Shape>(null), out _meshWithAnvil);

                    // Blocks whose last code part is "we" get the mesh turned by about 1.5708 rad
                    // (90°) around the block centre on Y.
                    if (bl.LastCodePart(0) == "we")
                    {
                        _meshWithAnvil = _meshWithAnvil.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0.0f, 1.57079637f, 0.0f);
                    }
                }
            }
            // Both sides seed HadAnvil from the loaded inventory, so the server marks a removal
            // of a loaded anvil dirty.
            HadAnvil = HasAnvil;
        }
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);

            _inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // On the first load Api is still null, so AfterBlocksLoaded runs only when data
            // arrives after Initialize.
            if (Api is not null)
            {
                _inventory.AfterBlocksLoaded(Api.World);
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            TreeAttribute invTree = new TreeAttribute();
            _inventory.ToTreeAttributes(invTree);
            // Stored under "inventory", the same key FromTreeAttributes reads back.
            tree["inventory"] = invTree;
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            // Ids under 1000 are inventory packets; the close packet closes the inventory.
            if (packetid < 1000)
            {
                _inventory.InvNetworkUtil.HandleClientPacket(player, packetid, data);
                // Marks the chunk modified so slot changes made through the dialog are saved.
                Api.World.BlockAccessor.GetChunkAtBlockPos(new BlockPos(Pos.X, Pos.Y, Pos.Z, 0)).MarkModified();
            }
            else if (packetid == (int)EnumBlockEntityPacketId.Close && player.InventoryManager is not null)
            {
                player.InventoryManager.CloseInventory(this.Inventory);
            }
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // The server sends the open packet to open the dialog; a second copy is not opened while one is
            // showing.
            if (packetid == (int)EnumBlockEntityPacketId.Open)
            {
                if (_dialog is null || !_dialog.IsOpened())
                {
                    _dialog = new GuiAnvilPile(base.Block.GetPlacedBlockName(Api.World, Pos), _inventory, Pos, Api as ICoreClientAPI);
                    _dialog.TryOpen();
                    // Clearing the field lets the next open packet build a fresh dialog.
                    _dialog.OnClosed += delegate ()
                    {
                        _dialog = null;
                    };
                }
            }

            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                ((IClientWorldAccessor)Api.World).Player.InventoryManager.CloseInventory(_inventory);
            }
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only selection box 0 opens the inventory; clicks on other boxes are declined.
            if (blockSel.SelectionBoxIndex > 0) return false;

            if (Api.IsServerSide())
            {
                ((ICoreServerAPI)Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, Pos, (int)EnumBlockEntityPacketId.Open, null);
                byPlayer.InventoryManager.OpenInventory(_inventory);
            }

            return true;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            if (base.Block is null) return false;

            // Returning true makes the anvil mesh stand in for the block's default mesh; without
            // an anvil the default mesh is drawn.
            if (HasAnvil)
            {
                mesher.AddMeshData(_meshWithAnvil);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called on each tick of a held interaction; returning false ends it. The checks run in
        /// order: hammer tier, a coin-typed trussell in the left hand, then the cooldown. Both
        /// sides run these checks, but only the server checks the pile's contents and mints.
        /// </summary>
        public bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            IPlayerInventoryManager? inv = byPlayer.InventoryManager;

            Config config = Api.ModLoader.GetModSystem<CoinageModSystem>().Config;
            if (inv.ActiveHotbarSlot?.Itemstack?.Item is not ItemHammer hammer || hammer.ToolTier < config.RequiredHammerToolTier)
            {
                // Only a hammer of too low a tier gets an error message; any other held item fails
                // silently.
                if (inv.ActiveHotbarSlot?.Itemstack?.Item is ItemHammer && Api.IsServerSide())
                {
                    (Api as ICoreServerAPI).SendIngameError(byPlayer as IServerPlayer, "need-better-hammer", Lang.Get("coinage:need-better-hammer"));
                }

                return false;
            }

            ItemSlot trussellSlot = byPlayer.Entity.LeftHandItemSlot;
            ItemStack trussell = trussellSlot?.Itemstack;
            if (trussell?.Item is not ItemTrussell || ItemCoin.GetCoinTypeId(trussell) is null)
            {
                return false;
            }

            // With a 500 ms cooldown, a step 300 ms after the last accepted one returns false and
            // leaves _lastHit unchanged.
            if ((DateTime.UtcNow - _lastHit).TotalMilliseconds < config.HammerCooldownMilliseconds)
            {
                return false;
            }
            _lastHit = DateTime.UtcNow;

            if (Api.IsServerSide())
            {
                if (CanMakeCoin || CanMakeTrussell)
                {
                    var rand = Api.World.Rand;

                    long coinTypeId = ItemCoin.GetCoinTypeId(trussell).Value;
                    // Small random sideways push in [-0.025, 0.025] on X and Z, with 0.05 upward.
                    Vec3d pushVec = new Vec3d((rand.NextDouble() - 0.5) / 20.0, 0.05, (rand.NextDouble() - 0.5) / 20.0);
                    if (CanMakeCoin)
                    {
                        // The coin item is the planchet's code with its first part replaced by
                        // "coin", e.g. "planchet-copper" becomes "coin-copper". One planchet is
                        // taken per coin.
                        ItemStack fresh = new ItemStack(Api.World.GetItem(PlanchetSlot.Itemstack.Item.CodeWithPart("coin", 0)), 1);
                        PlanchetSlot.TakeOut(1);
                        fresh.Attributes.SetLong("coinType", coinTypeId);
                        Api.World.SpawnItemEntity(fresh, Pos.ToVec3d().AddCopy(new Vec3d(0.5, 0.5, 0.5)), pushVec);
                        // rand.Next(1, 3) yields 1 or 2, choosing one of two hit sounds.
                        Api.World.PlaySoundAt(new AssetLocation($"sounds/effect/anvilhit{rand.Next(1, 3)}"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 32.0f, 0.75f);
                    }
                    else if(CanMakeTrussell)
                    {
                        // The trussell stays in the slot and only gains the coinType attribute, so
                        // it can itself be used to strike coins.
                        PlanchetSlot.Itemstack.Attributes.SetLong("coinType", coinTypeId);
                        Api.World.PlaySoundAt(new AssetLocation("sounds/effect/anvilmergehit"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 32.0f, 0.75f);
                    }

                    // Every successful strike costs one durability on each of the three tools.
                    AnvilSlot.Itemstack.Collectible.DamageItem(world, byPlayer.Entity, AnvilSlot, 1);
                    trussell.Collectible.DamageItem(world, byPlayer.Entity, trussellSlot, 1);
                    inv.ActiveHotbarSlot.Itemstack.Collectible.DamageItem(world, byPlayer.Entity, inv.ActiveHotbarSlot, 1);
                }
                else
                {
                    // The server ends the interaction when the pile holds neither a coin-ready nor
                    // a trussell-ready combination.
                    return false;
                }
            }

            return true;
        }
        private void OnSlotModified(int slotid)
        {
            if (!Api.IsServerSide()) return;

            // Only the anvil slot should trigger an update
            if (slotid == 0)
            {
                // Slot 0 is the anvil slot. MarkDirty is sent whenever an anvil is present or has
                // just left, and the placement sound plays only on the empty-to-anvil transition.
                if (HasAnvil)
                {
                    if (!HadAnvil)
                    {
                        Api.World.PlaySoundAt(new AssetLocation("sounds/block/planks"), Pos.X, Pos.Y, Pos.Z, null, true, 32f, 1f);
                    }
                    MarkDirty();
                    HadAnvil = true;
                }
                else if (HadAnvil)
                {
                    MarkDirty();
                    HadAnvil = false;
                }
            }
        }

        public override void OnBlockRemoved()
        {
            // Unsubscribes and closes any open dialog before the entity goes away; unloading does
            // the same below.
            _inventory.SlotModified -= OnSlotModified;
            _dialog?.TryClose();

            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            _inventory.SlotModified -= OnSlotModified;
            _dialog?.TryClose();

            base.OnBlockUnloaded();
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Clears the builder first, so only these hints appear; both show when the pile is
            // empty.
            dsc.Clear();

            if (!HasPlanchet)
            {
                dsc.AppendLine(LangUtils.Get("missing-planchets"));
            }

            if (!HasAnvil)
            {
                dsc.AppendLine(LangUtils.Get("missing-anvil"));
            }
        }
    }
}
