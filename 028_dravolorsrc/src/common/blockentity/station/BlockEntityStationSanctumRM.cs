/*
 * Runs a station block that shows up to six items on a shelf-style model and lets them be read by
 * players who have magic unlocked. Only players whose "ismagicunlocked" watched attribute is true
 * can interact, and a soulbound station only answers its bound player. A plain right-click opens a
 * dialog built from SetDialogValues. A sneak right-click either takes an item out through TryTake
 * or shelves a bookshelveable, spellshelveable item through TryPut. Each put or take sends a
 * spell-memorize packet for that slot index, and the type, material, angle and soulbind state go
 * through the tree attributes so initShelf can rebuild the client mesh.
 */
using System.IO;
using System.Text;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block.station;
using dravolor.src.common.slot.sanctum;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;
using dravolor.src.common.item;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using System;
using Vintagestory.GameContent;
using Vintagestory.API.Client.Tesselation;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace dravolor.src.common.blockentity.station
{
    public class BlockEntityStationSanctumRM : BlockEntityDisplay, IRotatable
    {

        /// <summary>
        /// Type name string exposed as a static property; nothing in this class reads it.
        /// </summary>
        public static string NAME { get; } = "BlockEntityStationSanctumRM";
        /// <summary>
        /// Client-side dialog, set only when OnInteract opens it on the client and cleared when the
        /// inventory closes or the block is removed.
        /// </summary>
        private GuiDialogStationSanctumRM? clientDialog;
        /// <summary>
        /// Block looked up from the world in Initialize; initShelf needs it to be a
        /// BlockStationSanctumRM before it limits the slots.
        /// </summary>
        private Block block;

        /// <summary>
        /// Variant and material from the placing item stack, kept in the tree attributes; while
        /// type is null no mesh is built.
        /// </summary>
        private string type;
        private string material;

        /// <summary>
        /// Fourteen slots, but only the indexes in UsableSlots can hold items, because initShelf
        /// sets every other slot's stack limit to 0.
        /// </summary>
        public InventoryGeneric inv;

        public float MeshAngleRad{ get; set; }
        public bool IsSoulbound { get; set; }
        public string? SoulboundPlayerID { get; set; }
        public int SoulboundPlayerMagicTier { get; set; } = 0;
        /// <summary>
        /// Written to the tree only when not null, under a leyline provider key.
        /// </summary>
        public Vec3i? ConnectedNexusPos { get; set; }

        public override InventoryBase Inventory => inv;
        /// <summary>
        /// Reported as the inventory class name to the display base.
        /// </summary>
        public override string InventoryClassName => "bookshelf";
        /// <summary>
        /// Names the collectible attribute that the display base reads to position each item on the
        /// shelf.
        /// </summary>
        public override string AttributeTransformCode => "onshelfTransform";

        private MeshData? mesh;
        /// <summary>
        /// Client-only transform that turns the station mesh by MeshAngleRad around the block
        /// centre.
        /// </summary>
        private float[]? mat;
        /// <summary>
        /// Builds a new array on every read; TryPut, initShelf and TryTake all treat indexes 0 to 5
        /// as the shelf slots.
        /// </summary>
        public int[] UsableSlots => [0, 1, 2, 3, 4, 5];
        public int Slot1MaxManaRequirement { get; set; }
        public int Slot2MaxManaRequirement { get; set; }
        public int Slot3MaxManaRequirement { get; set; }
        public int Slot4MaxManaRequirement { get; set; }
        public int Slot5MaxManaRequirement { get; set; }
        public int Slot6MaxManaRequirement { get; set; }

        public float GetModelOffsetX = 0.06f; // Left and right placement on the model, increase moves it to the right
        public float GetModelOffsetZ = 0.02f; // Towards and away placement on the model, increase moves it towards you
        public float GetModelOffsetY = 0.46f; // Vertical placement on the model, increases moves it up
        /// <summary>
        /// Slot id that the slot factory turns into an ItemSlotSanctumUpgrade; since 9 is not in
        /// UsableSlots, initShelf also sets its limit to 0.
        /// </summary>
        public int SlotUpgrade = 9;

        /// <summary>
        /// Slot factory passed to the inventory: id 9 gets the upgrade slot type and every other id
        /// gets a plain ItemSlot.
        /// </summary>
        private ItemSlot slot(int id, InventoryGeneric self)
        {
            if (id == SlotUpgrade)
            {
                return new ItemSlotSanctumUpgrade(self);
            }
            return new ItemSlot(self);
        }

        /// <summary>
        /// Builds the 14-slot inventory through the slot factory and hooks OnSlotModified before
        /// any world state exists.
        /// </summary>
        public BlockEntityStationSanctumRM() : base()
        {
            inv = new InventoryGeneric(14, "sanctumgrimoireslot", null, null, slot);
            inv.SlotModified += OnSlotModified;
        }

        /// <summary>
        /// Order matters: the inventory must exist before base.Initialize, and LateInitialize gets
        /// an id unique to this block position, e.g. block 10/64/-3 gives
        /// "sanctumupgradeslot-10/64/-3". The shelf is set up here only if FromTreeAttributes has
        /// not already built the mesh.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            InitInventory();
            block = api.World.BlockAccessor.GetBlock(Pos);
            base.Initialize(api);
            inv.Pos = Pos;
            inv.LateInitialize("sanctumupgradeslot-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            if (mesh == null && type != null)
            {
                initShelf();
            }
        }

        /// <summary>
        /// Does nothing until Api and type are both set. It builds the mesh and its rotation matrix
        /// on the client only, then on both sides sets the stack limit of slots 6 to 13 to 0.
        /// </summary>
        private void initShelf()
        {
            if (Api == null || type == null || Block is not BlockStationSanctumRM) return;
            if (Api.Side == EnumAppSide.Client)
            {
                mesh = (Block as BlockStationSanctumRM).GetOrCreateMesh(type, material);
                mat = Matrixf.Create().Translate(0.5f, 0.5f, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, -0.5f, -0.5f).Values;
            }

            if (block is not BlockStationSanctumRM) return;
            int[] slots = UsableSlots;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!ArrayExtensions.Contains(slots, i))
                {
                    Inventory[i].MaxSlotStackSize = 0;
                }
            }
        }

        /// <summary>
        /// Writes the hover text. Players without magic unlocked see only the "beyond your
        /// comprehension" line. The rest is shown only while a selection box is aimed at, and the
        /// item line only for boxes 5 and up.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                || forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
            {
                sb.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }

            if (forPlayer.CurrentBlockSelection == null)
            {
                return;
            }

            sb.AppendLine("================================");
            // An ID of "none" is what FromTreeAttributes fills in when none was saved, so it
            // counts as unbound even if the flag is set.
            if (IsSoulbound && !(SoulboundPlayerID == "none"))
            {
                // PlayerByUid is looked up for each use; a null result falls to the offline line.
                if (SoulboundPlayerID != null && forPlayer.Entity.World.PlayerByUid(SoulboundPlayerID) != null)
                {
                    if (forPlayer.Entity.World.PlayerByUid(SoulboundPlayerID).PlayerName != null)
                    {
                        sb.AppendLine("<font color=\"#eaa0ff\">Soulbound to: " + forPlayer.Entity.World.PlayerByUid(SoulboundPlayerID).PlayerName + "</font>");
                    }
                    else
                    {
                        sb.AppendLine("<font color=\"#eaa0ff\">Soulbound owner is offline.</font>");
                    }
                }
                else
                {
                    sb.AppendLine("<font color=\"#eaa0ff\">Soulbound owner is offline.</font>");
                }
            }
            else
            {
                sb.AppendLine("<font color=\"#ff8484\">This block has no soulbound mage.</font>");
            }
            sb.AppendLine("================================");

            // Selection boxes from 5 upward map to slots, e.g. box 7 shows slot 2. Boxes 0 to 4
            // give a negative index and stop here.
            int textSlotIndex = forPlayer.CurrentBlockSelection.SelectionBoxIndex - 5;
            if (textSlotIndex < 0 || textSlotIndex >= inv.Count) return;

            ItemSlot slot = inv[textSlotIndex];
            if (slot.Empty)
            {
                // The empty marker is shown only to the bound owner; other players see nothing for
                // an empty slot.
                if (IsSoulbound && !(SoulboundPlayerID == "none"))
                {
                    if (forPlayer.PlayerUID.Equals(SoulboundPlayerID))
                    {
                        sb.AppendLine("");
                        sb.AppendLine(Lang.Get(" - Empty"));
                        sb.AppendLine("");
                    }
                }
            }

            if (!slot.Empty)
            {
                sb.AppendLine("");
                // A durability of 0, which is also what GetInt returns when the attribute is
                // missing, is shown as 100%.
                if (slot.Itemstack.Attributes.GetInt("durability") == 0) 
                { 
                    sb.AppendLine(" - <font color=\"#99c9f9\">" + slot.Itemstack.GetName() + "</font> (100%)"); 
                } else 
                { 
                    sb.AppendLine(" - <font color=\"#99c9f9\">" + slot.Itemstack.GetName() + "</font> (" + slot.Itemstack.Attributes.GetInt("durability") + "%)"); 
                }
                sb.AppendLine("");
            }

            sb.AppendLine("================================");
        }

        /// <summary>
        /// Saves mesh selection, angle and soulbind state; the base call writes the inventory.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetString("type", type);
            tree.SetString("material", material);

            tree.SetFloat("meshAngleRad", MeshAngleRad);
            tree.SetBool("blockentity-sanctum-issoulbound_rm", IsSoulbound);
            tree.SetString("blockentity-sanctum-soulboundplayerid_rm", SoulboundPlayerID);
            tree.SetInt("blockentity-sanctum-soulboundplayermagictier_rm", SoulboundPlayerMagicTier);
            if (ConnectedNexusPos != null)
            {
                tree.SetVec3i("blockentity-station-connectedessenceproviderleyline-blockpos_rm", ConnectedNexusPos);
            }
        }

        /// <summary>
        /// An unsaved soulbound ID reads back as "none" and an unsaved tier as 0. initShelf runs
        /// again so that client updates rebuild the mesh with the new angle and type.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            type = tree.GetString("type");
            material = tree.GetString("material");

            MeshAngleRad = tree.GetFloat("meshAngleRad", 0f);
            IsSoulbound = tree.GetBool("blockentity-sanctum-issoulbound_rm", false);
            SoulboundPlayerID = tree.GetString("blockentity-sanctum-soulboundplayerid_rm", "none");
            SoulboundPlayerMagicTier = tree.GetInt("blockentity-sanctum-soulboundplayermagictier_rm", 0);
            ConnectedNexusPos = tree.GetVec3i("blockentity-station-connectedessenceproviderleyline-blockpos_rm");

            initShelf();
        }

        /// <summary>
        /// Used only when inv is null. It makes a plain 14-slot inventory without the upgrade slot
        /// factory and attaches the open, close and modify handlers.
        /// </summary>
        private void InitInventory()
        {
            if (null == inv)
            {
                inv = new InventoryGeneric(14, null, null);
                inv.OnInventoryClosed += OnInventoryClosed;
                inv.OnInventoryOpened += OnInvOpened;
                inv.SlotModified += OnSlotModified;
            }
        }

        private void OnInvOpened(IPlayer player) { }

        /// <summary>
        /// Disposes of the client dialog when the inventory closes.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            clientDialog?.Dispose();
            clientDialog = null;
        }

        /// <summary>
        /// Runs on every slot change. It refreshes Block, marks the entity dirty, with the redraw
        /// flag set only on the server, and on the client copies the new slot names and
        /// durabilities into an open dialog.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            MarkDirty(Api.Side == EnumAppSide.Server);

            if (Api is ICoreClientAPI && clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            }

            // Light level was not updating immediately, Force lighting update on block entity
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Checks run in order: magic unlocked, then bound owner, then not holding a resonator,
        /// wand or spellcasting tool, which returns false so this station does not handle that
        /// click.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                || byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            if (IsSoulbound)
            {
                // Only the bound player gets past this point while IsSoulbound is set.
                if (!SoulboundPlayerID.Equals(byPlayer.PlayerUID))
                {
                    return false;
                }
            }

            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return false;
            }

            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack stack = hotbarSlot.Itemstack;
            var col = stack?.Collectible;
            // Both flags come from the held collectible's JSON attributes and are false when the
            // hand is empty or the attributes are missing.
            bool isBookshelfable = col?.Attributes != null && col.Attributes["bookshelveable"].AsBool(false);
            bool isSpellable = col?.Attributes != null && col.Attributes["spellshelveable"].AsBool(false);

            // Without sneak, the client opens the dialog from a fresh tree. Both sides return true
            // so the click counts as handled.
            if (!byPlayer.Entity.Controls.Sneak)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    SyncedTreeAttribute tree = new SyncedTreeAttribute();
                    SetDialogValues(tree);

                    clientDialog = new GuiDialogStationSanctumRM("Sanctum", byPlayer.Entity, this, null, Pos, tree, Api as ICoreClientAPI);
                    clientDialog.TryOpen();
                }

                return true;
            }

            // A sneak with an empty hand, or with an item that is not bookshelveable, becomes a
            // take from the aimed slot.
            if (hotbarSlot.Empty || !isBookshelfable)
            {
                return TryTake(byPlayer, blockSel);
            }

            // Putting needs the item to be both bookshelveable and spellshelveable and the station
            // to be soulbound; any other case ends with false.
            if (isSpellable)
            {
                if (hotbarSlot.Empty || !isBookshelfable)
                {
                    return TryTake(byPlayer, blockSel);
                }

                if (!isBookshelfable) return false;
                // Uses the held block's place sound if it has one, otherwise the generic build
                // sound.
                AssetLocation sound = hotbarSlot.Itemstack?.Block?.Sounds?.Place?.Location;

                if (IsSoulbound)
                {
                    if (TryPut(hotbarSlot, blockSel, byPlayer))
                    {
                        Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts at the aimed slot and stops at the first empty usable slot: it moves the item,
        /// sends the owner's memorize packet, redraws and returns whether anything moved. An aim
        /// outside 0 to 5 returns false.
        /// </summary>
        private bool TryPut(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int selidx = blockSel.SelectionBoxIndex - 5;
            if (selidx < 0 || selidx >= inv.Count || !UsableSlots.Contains(selidx)) return false;

            for (int i = 0; i < inv.Count; i++)
            {
                // Starting at the aimed slot, the loop wraps to find the first empty one. With
                // selidx 4 it checks 4, 5, 6 and so on, then 0 after 13. Slots 6-13 have a max
                // stack size of 0 from initShelf, so they are skipped.
                int currentIndex = (selidx + i) % inv.Count;
                // The index check keeps the wrap-around inside slots 0 to 5.
                if (inv[currentIndex].Empty && UsableSlots.Contains(currentIndex))
                {
                    // Whatever is in the slot after the move is what gets reported below; if
                    // nothing moved, the slot stays empty and no packet is sent.
                    int moved = slot.TryPutInto(Api.World, inv[currentIndex]);
                    var currentItemStack = inv[currentIndex].Itemstack;

                    // The packet goes only to the bound owner, so stacks shelved by anyone else
                    // are never memorized.
                    if (IsSoulbound && player.PlayerUID.Equals(SoulboundPlayerID))
                    {
                        if (inv[currentIndex] != null && currentItemStack != null)
                        {
                            // A stack with more than one attribute is treated as carrying its own
                            // grimoire values. Keys it lacks are sent as 0.
                            if (currentItemStack.Attributes.Count > 1)
                            {
                                RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(player.Entity.World, currentIndex,
                                    currentItemStack.Collectible.LastCodePart(0),
                                    currentItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0f),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0f),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0f),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0f),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0f),
                                    currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0f)
                                );
                            }
                            else
                            {
                                // Otherwise the values come from the spell dictionary, looked up
                                // by the last part of the item code, so a code ending in "-x" uses
                                // key "x". A key that is not found sends all zeros.
                                int itemManaCost = 0;
                                float itemCastTime = 0.0f;
                                float itemDuration = 0.0f;
                                float damage = 0.0f;
                                float stats = 0.0f;
                                float effect = 0.0f;
                                float range = 0.0f;

                                if (DravoLor.FullSpellDictionary.ContainsKey(currentItemStack.Collectible.LastCodePart(0)))
                                {
                                    itemManaCost = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].ManaCost;
                                    itemCastTime = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].CastTime;
                                    itemDuration = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].Duration;

                                    damage = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].Damage;
                                    stats = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].Stats;
                                    effect = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].Effect;
                                    range = DravoLor.FullSpellDictionary[currentItemStack.Collectible.LastCodePart(0)].Range;
                                }

                                RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(player.Entity.World, currentIndex,
                                    currentItemStack.Collectible.LastCodePart(0),
                                    itemManaCost,
                                    itemCastTime,
                                    itemDuration,
                                    damage,
                                    stats,
                                    effect,
                                    range
                                );
                            }
                        }
                    }

                    updateMeshes();
                    MarkDirty(true);
                    return moved > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes one item from the aimed slot and gives it to the player. Whatever does not fit
        /// drops at the block centre, and the slot is reported as "nospell".
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int selidx = blockSel.SelectionBoxIndex - 5;
            // Unlike TryPut, any slot index up to 13 is accepted here.
            if (selidx < 0 || selidx >= inv.Count) return false;

            if (!inv[selidx].Empty)
            {
                // Only one item leaves per click, even from a larger stack.
                ItemStack stack = inv[selidx].TakeOut(1);

                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    AssetLocation sound = stack.Block?.Sounds?.Place?.Location;
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                }

                // TryGiveItemstack lowers StackSize by what the player received, so anything left
                // over is dropped into the world.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                }

                // Sent for every take, whoever the player is, with zeroed values that clear the
                // memorized spell for this slot index.
                RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(
                    byPlayer.Entity.World, 
                    selidx,
                    "nospell",
                    0,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f
                );

                updateMeshes();
                MarkDirty(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one transform per slot in a 7-wide grid. Slot 0 sits at x -0.315, y 0.5225 and z
        /// 0.25, and each further column adds 0.125 to x. Slot 7 starts the second row, 0.46875
        /// higher. The offset is then turned with the block, and the item is rotated around the
        /// block centre.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            tfMatrices = new float[Inventory.Count][];
            
            for (int index = 0; index < Inventory.Count; index++)
            {
                float x = (index % 7) * 2f / 16f + 0.0625f - 0.5f + 0.0625f + GetModelOffsetX;
                float y = (index / 7) * 7.5f / 16f + 0.0625f + GetModelOffsetY;
                float z = 0.23f + GetModelOffsetZ;

                var Vec3 = new Vec3f(x, y, z);

                // Fix for block rotation offsets due to new positions
                Vec3 = new Matrixf().RotateY(MeshAngleRad).TransformVector(Vec3.ToVec4f(0.0f)).XYZ;

                // Reading from the right, the item is rotated by MeshAngleRad around the block
                // centre and then shifted by the rotated offset.
                tfMatrices[index] = new Matrixf().Translate(Vec3.X, Vec3.Y, Vec3.Z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateY(MeshAngleRad)
                    .Translate(-0.5f, 0f, -0.5f).Values;
            }

            return tfMatrices;
        }

        /// <summary>
        /// Writes the soulbind fields plus "slotNname" and "slotNdurability" for slots 0 to 5.
        /// Empty slots get "Empty" and "0", and a stored durability of 0 is shown as "100".
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetBool("blockentity-sanctum-issoulbound_rm", IsSoulbound);
            dialogTree.SetString("blockentity-sanctum-soulboundplayerid_rm", SoulboundPlayerID);

            for (int i = 0; i < 6; i++)
            {
                if (!Inventory[i].Empty)
                {
                    dialogTree.SetString("slot" + i + "name", Inventory[i].Itemstack.GetName());
                    int durability = Inventory[i].Itemstack.Attributes.GetInt("durability");
                    dialogTree.SetString("slot" + i + "durability", durability == 0 ? "100" : durability.ToString());
                }
                else
                {
                    dialogTree.SetString("slot" + i + "name", "Empty");
                    dialogTree.SetString("slot" + i + "durability", "0");
                }
            }
        }

        /// <summary>
        /// Takes type and material from the placed stack's attributes, so a stack without them
        /// leaves type null and initShelf builds no mesh.
        /// </summary>
        public override void OnBlockPlaced(ItemStack? byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);

            type = byItemStack?.Attributes.GetString("type");
            material = byItemStack?.Attributes.GetString("material");
            
            initShelf();
        }

        /// <summary>
        /// Closes and disposes of any open dialog so it does not outlive the block.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();

            if (clientDialog != null)
            {
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }
        }

        /// <summary>
        /// Drops every slot's contents at the block centre before the base break handling runs.
        /// </summary>
        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            inv.DropAll(new Vec3d(Pos.X + .5f, Pos.Y + .5f, Pos.Z + .5f));

            base.OnBlockBroken();
        }

        /// <summary>
        /// Block rotation subtracts the turn in radians, e.g. 90 degrees takes about 1.5708 off the
        /// angle. The result is written back so FromTreeAttributes restores it.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad");
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// World-transform overload with the same angle update; the id mappings and flip axis are
        /// not used.
        /// </summary>
        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad");
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        // ITesselatorAPI renderer
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // The station mesh is added first, then the base adds the books. Returning true keeps
            // the default block mesh from also being drawn.
            mesher.AddMeshData(mesh, mat);
            // The base then draws the shelved items using the matrices from
            // genTransformationMatrices.
            base.OnTesselation(mesher, tessThreadTesselator);

            return true;
        }

        /// <summary>
        /// Sends the message packet only when running on the client; on the server nothing is sent.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        /// <summary>
        /// Resends memorize packets for every non-empty slot whose stack carries more than one
        /// attribute. Slots whose stacks have fewer attributes are skipped instead of falling back
        /// to the spell dictionary the way TryPut does.
        /// </summary>
        public void RunSoulbindPlayerGrimoireUpdateForCastingTool(IPlayer player)
        {
            for (int i = 0; i < inv.Count; i++)
            {
                int currentIndex = i;

                if (inv[currentIndex].Empty)
                {
                    continue;
                }

                var currentItemStack = inv[currentIndex].Itemstack;

                if (currentItemStack.Attributes.Count > 1)
                {
                    RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(
                        player.Entity.World,
                        currentIndex,
                        currentItemStack.Collectible.LastCodePart(0),
                        currentItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0f),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0f),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0f),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0f),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0f),
                        currentItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0f)
                    );
                }
            }
        }
    }
}
