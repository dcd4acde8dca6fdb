/*
 * Makes a portal block that sits on a foundry core one block below it and gives players a 16-slot
 * container window. Initialize builds the inventory's id from the block position, loads the
 * animator and registers a client renderer. The core's position is kept in ThaumicFoundryCorePos,
 * which is saved and loaded with the tree attributes. The block info text comes from the core.
 * When the portal is broken, the core's contents drop and then the portal's own slots drop. The
 * renderer and dialog are released when the block is removed or unloaded, and removal also
 * releases the block accessor.
 */
using Cairo;
using dravolor.src.system.interfaces;
using dravolor.src.client.dialog.stations;
using dravolor.src.client.renderer.block;
using dravolor.src.common.item.tool.spellcasting;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using dravolor.src.common.item;
using static dravolor.src.common.item.tool.spellcasting.ItemToolStaffRM;

namespace dravolor.src.common.blockentity.station.extra
{
    public class BlockEntityStationThaumicFoundryPortalRM : BlockEntityOpenableContainer
    {
        public static string NAME { get; } = "BlockEntityStationThaumicFoundryPortalRM";
        /// <summary>
        /// Null when the block has no animatable behavior, so every use must check for null.
        /// </summary>
        public BlockEntityAnimationUtil? animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        /// <summary>
        /// Position of the connected core, or null when none is known. GetBlockInfo and
        /// OnBlockBroken do nothing core-related while it is null.
        /// </summary>
        public Vec3i? ThaumicFoundryCorePos { get; set; }

        /// <summary>
        /// Created in Initialize and disposed in OnBlockRemoved, so it is null before
        /// initialization.
        /// </summary>
        private ICachingBlockAccessor? BlockAccess;
        
        /// <summary>
        /// Set only on the client while the window is open, and cleared again when the inventory
        /// closes or the block is removed.
        /// </summary>
        private GuiDialogStationThaumicFoundryPortalRM? clientDialog;

        private MagicStationThaumicFoundryPortalRendererRM? renderer;

        public int MaxSlots { get; set; }
        /// <summary>
        /// Builds a fresh array of every slot index on each call. With MaxSlots at 16 it returns 0
        /// through 15, and with MaxSlots at 0 it returns an empty array.
        /// </summary>
        public int[] UsableSlots {
            get
            {
                int[] slots = new int[MaxSlots];
                for(int i = 0; i < MaxSlots; i++)
                {
                    slots[i] = i;
                }

                return slots;
            }
        }

        public InventoryGeneric inventory;
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName
            => "StationThaumicFoundryPortalContents";
        public virtual string DialogTitle
            => Lang.Get("dravolor:Thaumic Foundry Portal");

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        protected string ThaumicFoundryStoredManaCurrentTextOnly { get; } = "blockentity-thaumicfoundry-storedmanacurrent_rm";
        protected string ThaumicFoundryStoredManaMaxTextOnly { get; } = "blockentity-thaumicfoundry-storedmanamax_rm";
        protected string ThaumicFoundryPoweredOnTextOnly { get; } = "blockentity-thaumicfoundry-poweredon_rm";
        protected string ThaumicFoundryInputItemCostTextOnly { get; } = "blockentity-thaumicfoundry-inputitemcost_rm";
        protected string ThaumicFoundryInputItemProcessingTimeTextOnly { get; } = "blockentity-thaumicfoundry-inputitemprocessingtime_rm";
        protected string ThaumicFoundryInputItemProcessCounterTextOnly { get; } = "blockentity-thaumicfoundry-inputitemprocesscounter_rm";
        protected string ThaumicFoundrySelectedTierToCraftTextOnly { get; } = "blockentity-thaumicfoundry-selectedtiertocraft_rm";
        protected string  ThaumicFoundryProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicfoundry-processingtime-current_rm";
        protected string ThaumicFoundryProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicfoundry-processingtime-max_rm";
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

        protected string ThaumicFoundryPortalInventoryIDTextOnly { get; } = "thaumicfoundryportalinventoryid";

        public IDictionary<string, ThaumicFoundryRecipes> ThaumicFoundryRecipes = new Dictionary<string, ThaumicFoundryRecipes>();

        public BlockEntityStationThaumicFoundryPortalRM() : base()
        {
            MaxSlots = 16;
            // Created with null class name and instance id; the real id is only given in
            // Initialize through LateInitialize, once Pos is known.
            inventory = new InventoryGeneric(MaxSlots, null!, null!, (id, self) => new ItemSlot(self));
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            inventory.Pos = Pos;
            // The id joins the key with the coordinates, so a portal at 10/64/-3 gets
            // "thaumicfoundryportalinventoryid-10/64/-3". Each placed portal therefore has its own
            // inventory id.
            inventory.LateInitialize(ThaumicFoundryPortalInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            BlockAccess = api.World.GetCachingBlockAccessor(false, false);

            if (api.World.Side.IsClient())
            {
                float rotY = Block!.Shape.rotateY;

                animUtil?.InitializeAnimator("thaumicfoundryportal", null, null, new Vec3f(0, rotY, 0));

                AnimationActivate();
            }

            if (api is ICoreClientAPI)
            {
                // Only the client can render, so the renderer is created and registered here.
                // DisposeRenderer must undo this on the same AfterBlit stage.
                this.renderer = new MagicStationThaumicFoundryPortalRendererRM(api as ICoreClientAPI, this.Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(this.renderer, EnumRenderStage.AfterBlit, "magicstationthaumicfoundryportalrenderer");
            }

            // The core is always taken as the block directly beneath. A portal at (10, 65, 3)
            // points to a core at (10, 64, 3), which replaces any position loaded earlier from the
            // tree.
            this.ThaumicFoundryCorePos = this.Pos.DownCopy(1).AsVec3i;
        }


        /// <summary>
        /// Appends nothing of its own. The text comes entirely from the core below, so a portal
        /// without a core entity beneath it shows no extra info.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if(this.ThaumicFoundryCorePos != null)
            {
                BlockEntityStationThaumicFoundryCoreRM? thaumicFoundryCoreRM = forPlayer.Entity.World.BlockAccessor.GetBlockEntity(this.ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;

                if(thaumicFoundryCoreRM != null)
                {
                    thaumicFoundryCoreRM.GetBlockInfo(forPlayer, dsc);
                }
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // The inventory is stored under its own "inventory" subtree, matching what
            // ToTreeAttributes writes.
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

            // Api is still null when the tree is read before Initialize, for example on chunk
            // load. In that case resolving the items against the world is skipped here.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }

            // A tree without this key yields null, which is what ToTreeAttributes leaves when no
            // core position was set.
            this.ThaumicFoundryCorePos = TreeAttributeUtil.GetVec3i(tree, $"blockentity-thaumicfoundry-connectedthaumicfoundrycore-blockpos_rm", null);

            if (Api != null && Api.Side == EnumAppSide.Client)
            {
                // On the client, fresh data from the server forces the block to be redrawn.
                MarkDirty(true);

                if (clientDialog != null)
                {
                    this.SetDialogValues(clientDialog.Attributes);
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;

            if(this.ThaumicFoundryCorePos != null)
            {
                TreeAttributeUtil.SetVec3i(tree, $"blockentity-thaumicfoundry-connectedthaumicfoundrycore-blockpos_rm", this.ThaumicFoundryCorePos);
            }
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Runs for any closing of the inventory. It drops the dialog reference so the next right
        /// click builds a new window, and marks the chunk modified so the change is saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            clientDialog?.Dispose();
            clientDialog = null;

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        private void OnSlotModified(int slot)
        {
            // Re-reads the block at Pos before refreshing the open dialog, so the dialog sees the
            // current block.
            Block = Api.World.BlockAccessor.GetBlock(Pos);

            if (Api is ICoreClientAPI && clientDialog != null) SetDialogValues(clientDialog.Attributes);

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // A resonator, staff or proto wand in the right hand makes the click return false and
            // opens no window. Any other item, or an empty hand, opens the container.
            if (!byPlayer.Entity.RightHandItemSlot.Empty)
            {
                ItemStack? stack = byPlayer.Entity.RightHandItemSlot.Itemstack;

                if (stack?.Class == EnumItemClass.Item)
                {

                    Item? item = byPlayer.Entity.RightHandItemSlot.Itemstack.Item;

                    if (item != null)
                    {
                        if (item is ItemToolResonatorRM || item is ItemToolStaffRM || item is ItemToolProtoWandRM)
                            return false;
                    }
                }
            }

            return TryOpenOutputInventoryGui(byPlayer, blockSel);
        }

        private void SetDialogValues(ITreeAttribute dialogTree)
        {
        }


        /// <summary>
        /// Cleanup order is renderer, animation, block accessor and dialog, with the base call
        /// last.
        /// </summary>
        public override void OnBlockRemoved()
        {
            DisposeRenderer();
            AnimationDeactivate();

            BlockAccess?.Dispose();

            if(clientDialog != null)
            {
                // The window is closed before being disposed, and the reference is cleared so a
                // second call skips this block.
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            if(this.ThaumicFoundryCorePos != null)
            {

                // The core's contents are dropped only if the entity at the stored position really
                // is a core. Any other block entity, or none, is skipped.
                BlockEntityStationThaumicFoundryCoreRM? coreEntityRM = this.Api.World.BlockAccessor.GetBlockEntity(this.ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;

                if(coreEntityRM != null)
                {
                    coreEntityRM.DropAllSynthesisInventoryContents(true);
                }
            } 
            
            AnimationDeactivate();
            // The portal's own slots drop at the block center, offset by 0.5 on each axis from the
            // corner at Pos.
            inventory.DropAll(Pos.ToVec3d().Add(0.5f, 0.5f, 0.5f));
            base.OnBlockBroken();
        }

        /// <summary>
        /// Unloading releases only the renderer and the block accessor. The inventory and core link
        /// stay, because the block still exists and is saved.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            DisposeRenderer();
            BlockAccess?.Dispose();
            BlockAccess = null;
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// Handles only the Close packet. It closes the inventory for the local player and then
        /// closes and disposes the base class's invDialog.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                (Api.World as IClientWorldAccessor)!.Player.InventoryManager.CloseInventory(Inventory!);

                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }

        /// <summary>
        /// Only the client acts here: it toggles the window, and the delegate builds a new dialog
        /// only when one must be opened. The method returns false on both sides.
        /// </summary>
        public bool TryOpenOutputInventoryGui(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                toggleInventoryDialogClient(byPlayer, delegate
                {
                    SyncedTreeAttribute attributes = new SyncedTreeAttribute();
                    SetDialogValues(attributes);

                    // Stored in clientDialog so OnInventoryClosed and OnBlockRemoved can close and
                    // dispose it later.
                    this.clientDialog = new GuiDialogStationThaumicFoundryPortalRM(Lang.Get("dravolor:Thaumic Foundry"), byPlayer.Entity, this, this.inventory, this.Pos, attributes, (Api as ICoreClientAPI)!);

                    return this.clientDialog;
                });
            }

            return false;
        }
        /// <summary>
        /// Returns true only when an animator exists. In the Vintage Story API, true means the
        /// block entity handles its own mesh and the default block mesh is not added.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if(this.animUtil != null)
            {
                return true;
            }

            return false;
        }

        private void OnClientGameTick(float dt)
        {
        }

        private void On500msGameTick(float dt)
        {
            if(this.ThaumicFoundryCorePos == null)
            {
                this.OnBlockRemoved();
            }
        }

        public void AnimationActivate()
        {
        }

        public void AnimationDeactivate()
        {
        }

        private void DisposeRenderer()
        {
            // Both removal and unloading call this. The null check and the reset to null make a
            // second call do nothing.
            if (this.renderer == null)
                return;

            (this.Api as ICoreClientAPI)?.Event.UnregisterRenderer(this.renderer, EnumRenderStage.AfterBlit);

            this.renderer.Dispose();
            this.renderer = null;
        }
    }
}
