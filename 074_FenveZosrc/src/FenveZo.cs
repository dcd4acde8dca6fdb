/*
 * Gives each player a one-slot trash inventory with a HUD slot drawn beside the hotbar. On a
 * player's first join, the server creates an inventory keyed "trashslot-" plus the player UID,
 * attaches it to the player and opens it. Both sides register the inventory class under
 * "trashslot" so the class registry can build it by name. Once the client level finalizes, the
 * client looks up the same key and, if it exists, builds a HUD element placed relative to the
 * hotbar. When a stack lands in the slot on the server, the owning player's mouse slot is emptied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FenveZo.src.Utils;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Vintagestory.Server.Network;

namespace FenveZo.src
{
    public class FenveZoModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            // The logger gets the API first so that later LogEvent calls on either side can use
            // it.
            RSLogger.LoggerSetApi(api);
            RSLogger.LogEvent($"Hello from template mod: {api.Side}");
        }


        ICoreClientAPI mCoreClient;
        TrashSlotGui mTrashDialog;
        public override void StartClientSide(ICoreClientAPI api)
        {
            RSLogger.LogEvent($"Hello from template mod client side: {Lang.Get("fenvezo:hello")}");
            mCoreClient = api;
            // This is the same class name the server registers, so both sides resolve "trashslot"
            // to this inventory type.
            ClientMain.ClassRegistry.RegisterInventoryClass("trashslot", typeof(TrashSlotInventory));
            // The HUD is built in the LevelFinalize handler rather than here because that handler
            // reads World.Player and its inventories.
            mCoreClient.Event.LevelFinalize += ClientLevelFinalize;
            base.StartClientSide(api);
        }

        private void ClientLevelFinalize()
        {
            IPlayer clientPlayer = mCoreClient.World.Player;
            // The key must match the one the server builds; for example, UID "abc" gives
            // "trashslot-abc". If it is absent, no dialog is created and the trash HUD does not
            // appear.
            string trashInvKey = "trashslot-" + clientPlayer.WorldData.PlayerUID;
            if (clientPlayer.InventoryManager.Inventories.ContainsKey(trashInvKey))
            {
                IInventory trashInv = clientPlayer.InventoryManager.Inventories[trashInvKey];
                mTrashDialog = new TrashSlotGui(mCoreClient, trashInv);
                // The dialog is registered before it is composed, and ComposeGui is called only
                // here, once per level.
                mCoreClient.Gui.RegisterDialog(mTrashDialog);
                mTrashDialog.ComposeGui();
            }
        }

        ICoreServerAPI mCoreServer;
        public override void StartServerSide(ICoreServerAPI api)
        {
            RSLogger.LogEvent($"Hello from template mod server side: {Lang.Get("fenvezo:hello")}");
            mCoreServer = api;
            api.Event.PlayerJoin += OnPlayerJoinServer;
            ServerMain.ClassRegistry.RegisterInventoryClass("trashslot", typeof(TrashSlotInventory));
            base.StartServerSide(api);
        }

        void OnPlayerJoinServer(IServerPlayer player)
        {
            // The inventory is created only when the key is missing, so later joins reuse the
            // player's existing inventory under that key.
            string trashInvKey = "trashslot-" + player.WorldData.PlayerUID;
            if (!player.InventoryManager.Inventories.ContainsKey(trashInvKey))
            {
                // The full key is passed as the inventory ID; the inventory strips the prefix off
                // again to find its owner.
                TrashSlotInventory trashInv = (TrashSlotInventory)ServerMain.ClassRegistry.CreateInventory("trashslot", trashInvKey, player.Entity.Api);
                ((ServerPlayer)player).SetInventory(trashInv);

                //This opens the initial slot when the Inventory is first created
                player.InventoryManager.Inventories[trashInvKey].Open(player);
            }
        }
    }

    /// <summary>
    /// This slot refuses every hold, take and take-from check. TryPutInto reports the whole
    /// requested quantity as handled while moving nothing.
    /// </summary>
    public class TrashSlot : ItemSlot
    {
        public TrashSlot(InventoryBase inventory) : base(inventory)
        {
        }

        public override bool CanHold(ItemSlot itemstackFromSourceSlot)
        {
            return false;
        }

        public override bool CanTake()
        {
            return false;
        }
        
        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
        {
            return false;
        }
        
        public override int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            return quantity;   
        }
    }

    /// <summary>
    /// A HUD element that never closes and has no toggle key. It hosts a single slot grid for the
    /// trash inventory next to the hotbar.
    /// </summary>
    public class TrashSlotGui : HudElement
    {
        public override bool PrefersUngrabbedMouse => false;
        public override string ToggleKeyCombinationCode => null;
        IInventory mTrashSlotInventory;
        ICoreClientAPI mClientApi;
        GuiComposer mHotbarComposer = null;
        ElementBounds mSlotBounds;
        LoadedTexture mBgTexture;

        public TrashSlotGui(ICoreClientAPI capi, IInventory inventory) : base(capi)
        {
            mClientApi = capi;
            mTrashSlotInventory = inventory;
            mBgTexture = new LoadedTexture(mClientApi);
            AssetLocation loc = new AssetLocation("fenvezo", "textures/icons/trashcan.ico");
            mClientApi.Render.GetOrLoadTexture(loc, ref mBgTexture);
        }

        /// <summary>
        /// Returning false keeps the HUD on screen after TryOpen.
        /// </summary>
        public override bool TryClose()
        {
            return false;
        }

        public void ComposeGui()
        {
            //Finds the hotbar so the trash slot can be added to it
            List<GuiDialog> guiDialogs = mClientApi.Gui.LoadedGuis;
            foreach (GuiDialog dialog in guiDialogs)
            {
                // Only a hotbar dialog that uses named composers instead of a single composer is
                // accepted.
                if (dialog is HudHotbar && dialog.SingleComposer == null)
                {
                        // FirstOrDefault on an empty composer dictionary yields a default pair
                        // whose Value is null, so that case is skipped.
                        if (dialog.Composers.FirstOrDefault().Value != null)
                        {
                            mHotbarComposer = dialog.Composers.FirstOrDefault().Value;
                        }
                }
            }

            if (mHotbarComposer != null)//First compose requires the hotbar Gui to be composed before it can add to it.
            {
                // The inventory is opened for the client player before the slot grid that displays
                // it is built.
                mTrashSlotInventory.Open(capi.World.Player);

                //Bounds setup
                ElementBounds slotOffsetBounds = mHotbarComposer.Bounds.RightCopy(70, 0, 0, 0);
                // The copy starts from the hotbar bounds offset by 70; clearing its parent lets it
                // act as the root bounds of a separate composer.
                slotOffsetBounds.ParentBounds = null;

                // This is a 1×1 grid placed 30 down inside the right-middle area of those bounds.
                mSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.RightMiddle, 0, 30, 1, 1);
                // The background pads 5 on each side and sizes itself to fit the slot.
                ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(5, 5);
                bgBounds.BothSizing = ElementSizing.FitToChildren;
                bgBounds.WithChildren(mSlotBounds);

                //Compose Gui
                Composers["trashslot"] = capi.Gui.CreateCompo("trashslotgui", slotOffsetBounds).AddShadedDialogBG(bgBounds, true).AddItemSlotGrid(mTrashSlotInventory, SendInvPacket, 1, mSlotBounds, "trashslotgrid").EndChildElements();

                // Disable hotbar-driven keyboard selection so the slot cannot be activated via 1–9 etc.
                GuiElementItemSlotGridBase slotGrid = Composers["trashslot"].GetSlotGrid("trashslotgrid");
                slotGrid.KeyboardControlEnabled = false;

                //Adds the initial slot to the hud
                Composers["trashslot"].Compose();
                // The HUD is shown once composing finishes, and TryClose refuses to hide it.
                TryOpen();

                if (mHotbarComposer != null)
                {
                    // The hotbar reference is only needed for bounds during composing, so it is
                    // released afterwards.
                    mHotbarComposer = null;
                }
            }
        }

        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
            // The trash icon is drawn only while the inventory is empty, so a held stack is shown
            // instead of the icon.
            if (mTrashSlotInventory.Empty && mBgTexture != null)
            {
                int padding = 5;

                // The icon is inset 5 on every side. For example, a 48-wide slot gives a 38-wide
                // icon starting 5 in from the slot edge.
                mClientApi.Render.RenderTexture(mBgTexture.TextureId, mSlotBounds.absX + padding, mSlotBounds.absY + padding, mSlotBounds.InnerWidth - padding * 2, mSlotBounds.InnerHeight - padding * 2, 50f);
            }
        }

        void SendInvPacket(object packet)
        {
            // Packets from slot-grid clicks are forwarded unchanged to the server.
            capi.Network.SendPacketClient(packet);
        }
    }

    /// <summary>
    /// A single-slot player inventory. The ID passed in has the form "trashslot-" plus UID, from
    /// which the owner's UID is taken.
    /// </summary>
    class TrashSlotInventory : InventoryBasePlayer
    {
        ItemSlot[] mSlots;
        string mOwningPlayer;

        public TrashSlotInventory(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api)
        {
            mSlots = GenEmptySlots(1);
            baseWeight = 1f;
            // For example, "trashslot-abc" becomes "abc", which OnItemSlotModified uses to look up
            // the player.
            mOwningPlayer = playerUID.Replace("trashslot-", "");
        }

        public TrashSlotInventory(string playerUID, ICoreAPI api) : base(playerUID, api)
        {
            mSlots = GenEmptySlots(1);
            baseWeight = 1f;
            mOwningPlayer = playerUID.Replace("trashslot-", "");
        }

        public override ItemSlot this[int slotId]
        {
            get
            {
                // With one slot, index 0 is the only valid value; anything else throws.
                if(slotId < 0 || slotId >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(slotId));
                }
                return mSlots[slotId];
            }
            set
            {
                if(slotId < 0 || slotId >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(slotId));
                }
                mSlots[slotId] = value;
            }
        }
        public override int Count
        {
            get
            {
                return mSlots.Length;
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            // The slots are replaced by whatever was saved; a count other than one is kept exactly
            // as loaded.
            mSlots = SlotsFromTreeAttributes(tree, null);
            if(mSlots.Length != 1)
            {
                return;
            }

            if(mSlots.Length == 1)
            {
                ItemSlot[] old = mSlots;
                // With exactly one loaded slot, a fresh array is made and the loaded slot object
                // is copied into it.
                mSlots = GenEmptySlots(1);
                for(int i=0; i < old.Length; i++)
                {
                    mSlots[i] = old[i];
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            SlotsToTreeAttributes(mSlots, tree);
            // After serializing, stacks are resolved against the world's blocks and items.
            ResolveBlocksOrItems();
        }

        public override void OnItemSlotModified(ItemSlot slot)
        {
            // This runs only on the server and only when the slot now holds a stack; emptying the
            // slot does nothing extra here.
            if(Api.Side == EnumAppSide.Server && slot.Itemstack != null)
            {
                IWorldAccessor iWorldAccessor = ((ServerCoreAPI)Api).World;
                IPlayer player = iWorldAccessor.PlayerByUid(mOwningPlayer);
                // The owner's held stack is cleared after the slot is filled.
                player.InventoryManager.MouseItemSlot.Itemstack = null;
            }

            base.OnItemSlotModified(slot);
        }

        public override ItemSlot GetAutoPushIntoSlot(BlockFacing atBlockFace, ItemSlot fromSlot)
        {
            // Returning null means no block face can auto-push items into this inventory.
            return null;
        }

        public override WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op = null, List<ItemSlot> skipSlots = null)
        {
            // An empty WeightedSlot is returned, so item-moving operations are offered no suited
            // slot here.
            return new WeightedSlot();
        }
    }
}
