/*
 * A block entity for a station with a 64-slot inventory. Only one catalyst slot is handled by
 * interaction, and the station links to a single essence provider block: an obelisk, a celestial
 * prism or a devouring void. Initialize loads the multiblock structure lists, fixes the inventory
 * id and starts the 500 ms tick listeners. The main tick reads which kind of provider sits at
 * ConnectedEssenceProviderPos and swaps five material names to match. Those names are saved in the
 * tree attributes and key the cached station mesh. The essence-infusion properties feed the info
 * box, and the rest of the file builds, caches and places the meshes for the items on display.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Much of the shared state comes from the base class, including MaxSlots,
    /// ConnectedEssenceProviderPos, the four msPossibleList lists, msHighlighted, invDialog, capi
    /// and PowerStatus; this class only reads and writes it.
    /// </summary>
    public class BlockEntityStationManaDistilleryRM : BEMSEssenceConsumerRM
    {
        /// <summary>
        /// Declared with new, so it hides the base class's static NAME rather than overriding it.
        /// </summary>
        public static new string NAME { get; } = "BlockEntityStationManaDistilleryRM";

        protected string ThaumicWorkbenchInventoryIDTextOnly { get; } = "thaumicworkbenchinventoryid";

        /// <summary>
        /// Builds a new array on every read, holding the indices 0 to 63. initShelf and TryPutInput
        /// test slot indices against it with Contains.
        /// </summary>
        public int[] UsableSlots
        {
            get
            {
                int[] slots = new int[64];
                for (int i = 0; i < 64; i++)
                {
                    slots[i] = i;
                }
                return slots;
            }
        }

        /// <summary>
        /// Gives the eight slots 11 to 18 that CanOutputItem scans, in that order. For example, i =
        /// 3 gives slot 14.
        /// </summary>
        public int[] UsableOutputSlots
        {
            get
            {
                int[] slots = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    slots[i] = 11 + i; // Output starts at index 11
                }
                return slots;
            }
        }

        /// <summary>
        /// Created in the constructor, but it has no id or world until Initialize calls
        /// LateInitialize.
        /// </summary>
        internal InventoryGeneric inventory;

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;

        private MeshData mesh;

        /// <summary>
        /// type and material are taken only from the stack that placed the block. initShelf does
        /// nothing while type is null.
        /// </summary>
        private string type;

        /// <summary>
        /// Set to the collectible being tesselated just before TesselateItem runs, so the texture
        /// indexer below knows which item's textures to look up.
        /// </summary>
        protected CollectibleObject nowTesselatingObj;

        /// <summary>
        /// Never assigned in this class, so it keeps its default of 0. The slot factory, the
        /// interaction methods and the info box all treat slot 0 as the catalyst slot.
        /// </summary>
        public int SlotInput;

        /// <summary>
        /// These five names pick the station model variant. OnGameTick500 rewrites them to match
        /// the linked provider, and ToTreeAttributes and FromTreeAttributes persist them. Joined
        /// with dashes, they form the key of the station mesh cache in getMesh.
        /// </summary>
        public string swappablematerial1 = "material1";
        public string swappablematerial2 = "material2";
        public string swappablematerial3 = "material3";
        public string swappablematerial4 = "material4";
        public string swappablematerial5 = "material5";
        private string material;
        private float[] mat;

        /// <summary>
        /// Holds one placement matrix for each of the first four slots, rebuilt by updateMeshes.
        /// OnTesselation only draws slot 0 with it.
        /// </summary>
        protected float[][] tfMatrices;

        /// <summary>
        /// A rotation in radians about the vertical axis through the block center. initShelf uses
        /// it to build mat, and OnTransformed shifts it when the block is rotated.
        /// </summary>
        public float MeshAngleRad { get; set; }

        public override InventoryBase Inventory
        {
            get { return inventory; }
        }

        /// <summary>
        /// ClassCode also returns this string, so it names the shared display mesh cache
        /// ("meshesDisplay-" plus this value).
        /// </summary>
        public override string InventoryClassName => "StationThaumicWorkbenchContents";

        public virtual string DialogTitle
        {
            get { return Lang.Get("Output"); }
        }

        /// <summary>
        /// The provider kind is kept as the string form of an ELinkedEssenceProvider value.
        /// OnGameTick500 compares and assigns these strings to choose a material set.
        /// </summary>
        public string PreviousLinkedEssenceProvider { get; set; }
        public string CurrentLinkedEssenceProvider { get; set; }
        /// <summary>
        /// This infusion state is read by GetBlockInfo and SetDialogValues and cleared by
        /// ResetEssenceAndItemInfo.
        /// </summary>
        public float EssenceProcessingTimeCurrent { get; set; }
        public float EssenceProcessingTimeMax { get; set; }
        public float EssenceProcessingItemCost { get; set; }
        public float EssenceProviderAvailableEssenceAmount { get; set; }
        public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }
        public string EssenceInfusionRequiredEssenceType { get; set; }
        public int EssenceInfusionRequiredEssenceAmount { get; set; }
        public string EssenceInfusionOutputItemId { get; set; }
        public int EssenceInfusionOutputAmount { get; set; }

        public BlockEntityStationManaDistilleryRM()
        {
            // MaxSlots must be set before the inventory is built, because it fixes the slot count
            // at 64.
            MaxSlots = 64;
            // The factory runs once for each slot id while the inventory is built. At that point
            // SlotInput is still 0, so slot 0 becomes the catalyst input slot and the other 63
            // become output slots.
            inventory = new InventoryGeneric(MaxSlots, null, null, (id, self) =>
            {
                if (id == SlotInput)
                {
                    return new ItemSlotManaDistilleryInput(self);
                }
                    
                else return new ItemSlotOutput(self);
            });
            // Any change to a slot rebuilds the meshes and marks the chunk modified through
            // OnSlotModified. Closing the inventory clears highlights and disposes the dialog.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            capi = api as ICoreClientAPI;

            // Starts as "none" on every load. The first OnGameTick500 then replaces it with the
            // real provider kind, so the persisted materials may be rewritten on that tick.
            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
            PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;

            inventory.Pos = Pos;
            // The coordinates are part of the inventory id, so each station in the world gets its
            // own id. For a block at 10/64/-3 the id is "manadistilleryinventoryid-10/64/-3".
            inventory.LateInitialize("manadistilleryinventoryid" + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            // Each of the four optional attribute arrays is turned into MultiblockStructure
            // objects and added to its list. Interact later picks one of these lists by the block
            // code path.
            if (Block.Attributes != null)
            {
                if (Block.Attributes["multiblockStructuresAlteration"].Exists)
                {
                    foreach (JsonObject item in Block.Attributes["multiblockStructuresAlteration"].AsArray())
                    {
                        MultiblockStructure ms = item.AsObject<MultiblockStructure>();
                        // Each structure is prepared with InitForUse(0) before it is added, and it
                        // is then checked from the station's position in Interact.
                        ms.InitForUse(0);
                        msPossibleListAlteration.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresInvocation"].Exists)
                {
                    foreach (JsonObject item in Block.Attributes["multiblockStructuresInvocation"].AsArray())
                    {
                        MultiblockStructure ms = item.AsObject<MultiblockStructure>();
                        ms.InitForUse(0);
                        msPossibleListInvocation.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresEnchantment"].Exists)
                {
                    foreach (JsonObject item in Block.Attributes["multiblockStructuresEnchantment"].AsArray())
                    {
                        MultiblockStructure ms = item.AsObject<MultiblockStructure>();
                        ms.InitForUse(0);
                        msPossibleListEnchantment.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresConjuration"].Exists)
                {
                    foreach (JsonObject item in Block.Attributes["multiblockStructuresConjuration"].AsArray())
                    {
                        MultiblockStructure ms = item.AsObject<MultiblockStructure>();
                        ms.InitForUse(0);
                        msPossibleListConjuration.Add(ms);
                    }
                }
            }

            // Both listeners run every 500 ms on each side. OnGameTickEssenceProcessing has an
            // empty body.
            RegisterGameTickListener(OnGameTick500, 500);
            RegisterGameTickListener(OnGameTickEssenceProcessing, 500);

            // Only ticked on client
            if (api.World.Side.IsClient()) { RegisterGameTickListener(OnGameTickHighlights, 500); }

            // On a fresh Initialize, type is set only if OnBlockPlaced ran earlier on this
            // instance. Otherwise the shelf mesh and the slot limits are left alone here.
            if (mesh == null && type != null) initShelf();
            if (capi != null)
            {
                updateMeshes();
                // Unregistered again in OnBlockRemoved and OnBlockUnloaded, so a removed or
                // unloaded station stops reacting to the events.
                api.Event.RegisterEventBusListener(OnEventBusEvent);
            }
        }

        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            // Only the three transform-editing events matter here. Each one means a model
            // transform may have changed, so the cached display meshes are stale.
            if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms") return;
            if (capi == null || Inventory.Empty) return;

            EntityPos plrPos = capi.World.Player.Entity.Pos;
            // Players more than 20 blocks away skip the rebuild. The distance is measured from the
            // block position to the player's entity position.
            if (Pos.DistanceTo(plrPos.X, plrPos.Y, plrPos.Z) > 20) return;

            // Cache entries are removed only for occupied slots. updateMeshes then regenerates
            // them through getOrCreateMesh with the new transforms.
            for (int i = 0; i < DisplayedItems; i++)
            {
                if (!Inventory[i].Empty)
                {
                    string key = getMeshCacheKey(Inventory[i]);
                    MeshCache.Remove(key);
                }
            }
            updateMeshes();
            MarkDirty(true);
        }

        private void initShelf()
        {
            // Needs the Api, a type from placement, and a block of the foundry core class. If any
            // of these is missing, nothing is set up, including the slot limits further down.
            if (Api == null || type == null || !(Block is BlockStationThaumicFoundryCoreRM)) return;
            if (Api.Side == EnumAppSide.Client)
            {
                mesh = ((Block as BlockStationThaumicFoundryCoreRM)).GetOrCreateMesh(type, material);
                // Moves the origin to the block center, rotates, and moves back, so MeshAngleRad
                // turns the model in place about the vertical center line.
                mat = Matrixf.Create()
                    .Translate(0.5f, 0.5f, 0.5f)
                    .RotateY(MeshAngleRad)
                    .Translate(-0.5f, -0.5f, -0.5f)
                    .Values
                ;
            }

            // A slot outside UsableSlots gets a stack limit of 0. With 64 slots and UsableSlots
            // covering 0 to 63, every slot stays usable.
            int[] usableSlots = UsableSlots;
            for (int i = 0; i < inventory.Count; i++)
            {
                if (!usableSlots.Contains(i))
                {
                    inventory[i].MaxSlotStackSize = 0;
                }
            }
        }
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            // With no placing stack, both values become null through the null-conditional access,
            // and initShelf then returns early.
            type = byItemStack?.Attributes.GetString("type");
            material = byItemStack?.Attributes.GetString("material");
            initShelf();
        }
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            // A player without the watched "ismagicunlocked" flag set to true gets a message and
            // no interaction. GetBlockInfo and OnPlayerRightClick use the same gate.
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // Holding one of these tool types ends the interaction with false, so this method does
            // not handle that right click.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)) { return false; }

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack itemstack = slot.Itemstack;
            CollectibleObject collectible = itemstack?.Collectible;
            bool isShelveable = collectible?.Attributes != null && collectible.Attributes["tabletshelveable"].AsBool(false);
            bool isUpgrade1Shelveable = collectible?.Attributes != null && collectible.Attributes["thaumicfoundryupgradeshelveable1"].AsBool(false);

            // Selection boxes 0 to 2 are not slots. Box 3 maps to slot 0, box 4 to slot 1, and so
            // on.
            int slotIndex = blockSel.SelectionBoxIndex - 3;
            if (slotIndex < 0) return false;

            // Only an empty-handed click on the input slot's box does anything, and that takes the
            // catalyst out. Every other case returns false.
            if (slotIndex == SlotInput)
            {
                if (slot.Empty)
                {
                    return TryTake(byPlayer, blockSel);
                }
            }

            return false;
        }

        private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            // Uses the same box-to-slot offset of 3 as OnInteract, and accepts only the input
            // slot.
            int slotIndex = blockSel.SelectionBoxIndex - 3;
            if (slotIndex != SlotInput) return false;

            if (!UsableSlots.Contains(slotIndex)) return false;

            // targetSlotIndex is the same on every pass, so each pass tests the input slot. When
            // that slot is occupied the loop finds nothing and the method returns false.
            for (int i = 0; i < inventory.Count; i++)
            {
                int targetSlotIndex = slotIndex;
                if (inventory[targetSlotIndex].Empty)
                {
                    if (!player.Entity.RightHandItemSlot.Empty && player.Entity.RightHandItemSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                    {
                        MarkDirty(true);
                    }
                            
                    // Moves at most one item from the player's slot into the input slot. The
                    // result is true only if an item actually moved.
                    int moved = slot.TryPutInto(Api.World, inventory[targetSlotIndex], 1);
                    MarkDirty(true);
                    return moved > 0;
                }
            }

            return false;
        }

        private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int slotIndex = blockSel.SelectionBoxIndex - 3;
            return false;
        }

        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only the catalyst slot can be emptied this way.
            int slotIndex = blockSel.SelectionBoxIndex - 3;
            if (slotIndex != SlotInput) return false;

            if (!inventory[slotIndex].Empty)
            {
                // Takes the whole stack at once, so several catalysts come out in a single click.
                ItemStack stack = inventory[slotIndex].TakeOutWhole();
                // The place sound plays only if the player accepted at least part of the stack.
                // Items without a block sound fall back to the generic build sound.
                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    AssetLocation sound = stack.Block?.Sounds?.Place.Location;
                    Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                }

                // Whatever the player could not hold is dropped as an item entity, offset by half
                // a block on each axis from the player's position.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5));
                }
                // Removing the catalyst clears the infusion data, so the info box stops showing
                // processing lines.
                ResetEssenceAndItemInfo();
                updateMeshes();
                MarkDirty(true);
                return true;
            }
            return false;
        }

        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            // Reads the stored angle and subtracts the world rotation. A 90° rotation on an angle
            // of 0 stores about -1.5708 rad (−π/2).
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // The inventory lives in its own "inventory" subtree, which ToTreeAttributes writes.
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            if (Api != null)
            {
                // Resolving item references needs a world. When the tree arrives before
                // Initialize, Api is null and this step is skipped.
                inventory.AfterBlocksLoaded(Api.World);
            }
            // A missing key falls back to the default name for that slot, which is the same set
            // the "none" provider uses.
            swappablematerial1 = tree.GetString("material1", "material1");
            swappablematerial2 = tree.GetString("material2", "material2");
            swappablematerial3 = tree.GetString("material3", "material3");
            swappablematerial4 = tree.GetString("material4", "material4");
            swappablematerial5 = tree.GetString("material5", "material5");
            // On the client the new materials or items only show after a redraw, so this marks the
            // block dirty and rebuilds the item meshes.
            if (Api?.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
                updateMeshes();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
            tree.SetString("material1", swappablematerial1);
            tree.SetString("material2", swappablematerial2);
            tree.SetString("material3", swappablematerial3);
            tree.SetString("material4", swappablematerial4);
            tree.SetString("material5", swappablematerial5);

            // Also writes the power status, which this class stores but never reads back in
            // FromTreeAttributes.
            tree.SetString("blockentity-station-powerstatus_rm", PowerStatus);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Locked players see only the locked message and nothing else about the station.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }

            dsc.AppendLine("================================");

            if (Block != null)
            {
                int amountOfMagicStations = 0;

                // The count can only be 0 or 1, because a single provider position is tracked.
                if (ConnectedEssenceProviderPos != null) { amountOfMagicStations++; }

                // When exactly one provider is linked, the "full" text is appended to show that no
                // more links fit.
                if (amountOfMagicStations == 1)
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + amountOfMagicStations + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                else
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + amountOfMagicStations);

                dsc.AppendLine("================================");
                // The provider details appear only while the viewing player is sneaking and a
                // provider is linked.
                if (forPlayer.Entity.Controls.Sneak && amountOfMagicStations > 0)
                {
                    AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
                    dsc.AppendLine("================================");
                }
            }

            // This status line is chosen by link and slot state. It shows the connect hint, the
            // hint to add a catalyst, or the infusing message.
            if (ConnectedEssenceProviderPos == null)
            {
                dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Connect to an essence generator.</font>"));
            }
            else
            {
                if (inventory[SlotInput].Empty)
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Throw catalyst into the opening.</font>"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Currently infusing essence.</font>"));
                }
            }

            dsc.AppendLine("================================");

            //if recipe exists
            if (!inventory[SlotInput].Empty && EssenceInfusionTotalTimeToCompleteRecipe > (int)Math.Floor(EssenceProcessingTimeCurrent))
            {
                dsc.AppendLine(Lang.Get("Processing: <font color=\"#99c9f9\">{0} x{1}</font>", [inventory[SlotInput].GetStackName(), inventory[SlotInput].StackSize]));
                dsc.AppendLine(Lang.Get("Essence Cost: <font color=\"#99c9f9\">{0}</font>", EssenceInfusionRequiredEssenceAmount));

                dsc.AppendLine("================================");
                // The remaining time uses one item's recipe time, while the total multiplies by
                // the stack size. For example, 30 × 4 catalysts gives 120 against the same current
                // progress.
                dsc.AppendLine(Lang.Get("Time Remaining: <font color=\"#99c9f9\">{0}</font>", RMUtilities.CalculateTime(EssenceInfusionTotalTimeToCompleteRecipe, (float)Math.Floor(EssenceProcessingTimeCurrent))));
                dsc.AppendLine(Lang.Get("Total Time: <font color=\"#99c9f9\">{0}</font>", RMUtilities.CalculateTime(EssenceInfusionTotalTimeToCompleteRecipe * inventory[SlotInput].StackSize, (float)Math.Floor(EssenceProcessingTimeCurrent))));

                dsc.AppendLine(Lang.Get(" ")); //just to add an empty line
                // The output id is looked up first as an item, then as a block, and a one-item
                // stack is built only to get its display name.
                AssetLocation loc = new(EssenceInfusionOutputItemId);

                Item item = Api.World.GetItem(loc);
                Block block = Api.World.GetBlock(loc);
                ItemStack baked = null;

                if (item != null)
                {
                    baked = new ItemStack(item, 1);
                }
                else if (block != null)
                {
                    baked = new ItemStack(block, 1);
                }
                else
                {
                    // When the output id resolves to neither an item nor a block, the method logs
                    // it and returns here, so the invalid-item and essence lines below are not
                    // added.
                    RMReferences.Logger("Could not resolve item or block for: " + loc);
                    return;
                }

                dsc.AppendLine(Lang.Get("Output: <font color=\"#99c9f9\">{0} x{1}</font>", [baked.GetName(), EssenceInfusionOutputAmount]));
                dsc.AppendLine("================================");
            }

            // A required essence amount of 0 while a catalyst is present is shown as an invalid
            // item.
            if (!inventory[SlotInput].Empty && EssenceInfusionRequiredEssenceAmount == 0)
            {
                dsc.AppendLine("<font color=\"#ff8484\">Invalid item.</font>");
            }
            if (!inventory[SlotInput].Empty && ConnectedEssenceProviderPos != null)
            {
                int availableEssence = 0;

                // Reads the stored essence from whichever of the three provider block entities
                // sits at the linked position. If none matches, the available amount stays 0.
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationObeliskRM obelisk)
                {
                    availableEssence = obelisk.StoredEssenceCurrent;
                }
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationCelestialPrismRM prism)
                {
                    availableEssence = prism.StoredEssenceCurrent;
                }
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationDevouringVoidRM voidPrism)
                {
                    availableEssence = voidPrism.StoredEssenceCurrent;
                }

                // This only warns. Nothing here stops processing or changes any state.
                if (EssenceInfusionRequiredEssenceAmount > availableEssence)
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#ff8484\">Not enough essence to process!</font>"));
                }
            }
        }

        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            if (posIn != null)
            {
                // The line shows the placed block's name and the straight-line distance from this
                // station, rounded to one decimal place.
                dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z, 0)).GetPlacedBlockName(Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z, 0))) + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1).ToString() + "m");
                // X and Z are shown relative to the map center by subtracting half the map size
                // with integer division. For example, with MapSizeX = 1024000 and X = 512100, the
                // display shows 100.
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - (Api.World.BlockAccessor.MapSizeX / 2)).ToString() + ", " + posIn.Y.ToString() + ", " + (posIn.Z - (Api.World.BlockAccessor.MapSizeZ / 2)).ToString() + "</font>");
            }
        }

        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            var possibleMultiblocks = new List<MultiblockStructure>();
            // The block code path chooses the structure list. The checks run in the order
            // conjuration, enchantment, invocation, alteration, and a matching word whose list is
            // null or empty falls through to the next. If nothing matches, the interaction is
            // declined.
            if (Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null && msPossibleListConjuration.Count > 0)
            {
                possibleMultiblocks = msPossibleListConjuration;
            }
            else if (Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null && msPossibleListEnchantment.Count > 0)
            {
                possibleMultiblocks = msPossibleListEnchantment;
            }
            else if (Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null && msPossibleListInvocation.Count > 0)
            {
                possibleMultiblocks = msPossibleListInvocation;
            }
            else if (Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null && msPossibleListAlteration.Count > 0)
            {
                possibleMultiblocks = msPossibleListAlteration;
            }
            else
            {
                return false;
            }
            // This bool checks if the player is pressing the sneak key while interacting
            bool shouldHighlight = byPlayer.WorldData.EntityControls.ShiftKey;

            // Multiblock stuff
            // Get incomplete block numbers from all possible multiblocks for a given block entity
            int[] incompleteBlockNumbers = new int[possibleMultiblocks.Count];
            int[] haveBlockNumbers = new int[possibleMultiblocks.Count];
            int mostlyCompleteMSIndex = 0;
            var pos = Pos;

            if (shouldHighlight)
            {
                for (int i = 0; i < possibleMultiblocks.Count; i++)
                {
                    int haveCount = 0;
                    // Each candidate structure is checked from this block's position. The returned
                    // incomplete count is stored per structure, and haveCount counts how many
                    // times the callback runs.
                    int incompleteCount = possibleMultiblocks[i].InCompleteBlockCount(Api.World, Pos, (haveBlock, wantLoc) =>
                    {
                        haveCount++;
                    });

                    haveBlockNumbers[i] = haveCount;
                    incompleteBlockNumbers[i] = incompleteCount;
                }
                // Check which multiblock has fewest incomplete parts
                int minIncomplete = int.MaxValue;
                // Picks the structure with the fewest incomplete blocks. The strict < keeps the
                // earliest index on a tie: with counts {4, 2, 2}, index 1 wins.
                for (int i = 0; i < possibleMultiblocks.Count; i++)
                {
                    if (incompleteBlockNumbers[i] < minIncomplete)
                    {
                        minIncomplete = incompleteBlockNumbers[i];
                        mostlyCompleteMSIndex = i;
                    }
                }

                // A fully built structure with 0 incomplete blocks leaves msHighlighted as it was,
                // and the else branch below then clears that old highlight.
                if (incompleteBlockNumbers[mostlyCompleteMSIndex] > 0)
                {
                    // Hightlight the mostly complete multiblock
                    msHighlighted = possibleMultiblocks[mostlyCompleteMSIndex];
                }
                
            }

            // When not sneaking, every count stays 0, so control always goes to the else branch.
            if (shouldHighlight && incompleteBlockNumbers[mostlyCompleteMSIndex] > 0)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    // Marks the missing parts of the closest structure for this player, and the
                    // click is not consumed.
                    msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, pos);
                }
                    
                return false;
            }
            else
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    // Any earlier highlight is removed both when not sneaking and when the closest
                    // structure is already complete.
                    msHighlighted?.ClearHighlights(Api.World, byPlayer);
                }

                // End of Multiblock stuff
                if (!shouldHighlight)
                {
                    return false;
                }
                else
                {
                    // Sneaking with a complete structure consumes the click only when the hand is
                    // empty. Any held item gives false.
                    var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                    if (slot.Empty)
                    {
                        return true; //leaves the thing open, just disables highlight
                    }
                }
            }

            return false;
        }

        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            // Replacements are collected first and applied in a second loop, because changing a
            // Dictionary's keys while enumerating it with foreach throws an exception.
            Dictionary<AssetLocation, AssetLocation> replacemenents = new Dictionary<AssetLocation, AssetLocation>();

            foreach (KeyValuePair<AssetLocation, int> blockNum in ms.BlockNumbers)
            {
                // WildCardReplace returns null for a key that does not match the pattern, so only
                // matching block codes are renamed.
                AssetLocation searchResult = WildcardUtil.WildCardReplace(blockNum.Key, search, replace);
                if (searchResult != null)
                {
                    replacemenents.Add(blockNum.Key, searchResult);
                }
            }

            foreach (KeyValuePair<AssetLocation, AssetLocation> replacement in replacemenents)
            {
                // Not the most efficient way of doing this but whatever
                ChangeKeyInDict(ms.BlockNumbers, replacement.Key, replacement.Value);
            }
        }

        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            // Returns false and changes nothing if oldKey is missing. If newKey already exists,
            // its value is overwritten by the moved value.
            if (!dict.Remove(oldKey, out value))
                return false;
            dict[newKey] = value;
            return true;
        }

        private void OnInvOpened(IPlayer player)
        {
            
        }

        private void OnInventoryClosed(IPlayer player)
        {
            // Highlights are client-side state, so they are cleared only there. The dialog is
            // disposed and nulled so that a later open creates a fresh one.
            if (Api.Side == EnumAppSide.Client)
            {
                msHighlighted?.ClearHighlights(Api.World, player);
            }
                
            invDialog?.Dispose();
            invDialog = null;
            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        private void OnSlotModified(int slot)
        {
            // Re-reads the block at this position before redrawing, so a block that changed state
            // since Initialize is picked up.
            Block = Api.World.BlockAccessor.GetBlock(Pos);

            updateMeshes();
            // Marking the chunk modified makes the changed inventory count as unsaved chunk data.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            // A fixed limit of 64. It does not read the per-slot MaxSlotStackSize.
            return 64;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)) { return false; }

            // After the magic gate and tool filter, an empty hand or any held item that is not a
            // spellcasting tool gives true.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                return true;
            }
            else if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return true;
            }

            return false;
        }

        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            // Copies the three processing values into a dialog tree under fixed keys.
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm", EssenceProcessingTimeCurrent);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingitemcost_rm", EssenceProcessingItemCost);
        }

        public override void OnBlockRemoved()
        {
            // Removal stops the sound and the event bus listener before the base class runs its
            // own cleanup.
            translocatingSound?.Dispose();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                msHighlighted?.ClearHighlights(Api.World, byPlayer);
            }
                
            // OnBreak Disconnect all Leylines connected
            if (ConnectedEssenceProviderPos != null)
            {
                // Breaking the station unlinks it on the provider side. Each provider type that
                // matches the linked block entity gets a disconnect effect, has its station link
                // set to null, and is marked dirty.
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationObeliskRM obelisk)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    obelisk.LeylineBlockPosConnectedStation1 = null;
                    obelisk.MarkDirty(true);
                }
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationCelestialPrismRM prism)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    prism.LeylineBlockPosConnectedStation1 = null;
                    prism.MarkDirty(true);
                }
                if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationDevouringVoidRM voidPrism)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    voidPrism.LeylineBlockPosConnectedStation1 = null;
                    voidPrism.MarkDirty(true);
                }
            }

            base.OnBlockBroken();
            // The contents drop one block above the station's position after the base break logic
            // runs.
            inventory.DropAll(new Vec3d(Pos.X, Pos.Y + 1, Pos.Z));
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            translocatingSound?.Dispose();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // Packet 1001 tells the client to close this inventory and dispose of any open dialog.
            if (packetid == 1001)
            {
                (Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }

        private MeshData getMesh(ITesselatorAPI tesselator)
        {
            // The cache is shared through the object cache for every station under this Api, keyed
            // by the five material names. Stations linked to the same kind of provider therefore
            // reuse one generated mesh.
            Dictionary<string, MeshData> modeldatas = ObjectCacheUtil.GetOrCreate(Api, "blockManaDistilleryBlockMeshes", () =>
            {
                return new Dictionary<string, MeshData>();
            });

            MeshData meshData;

            // Returns null unless the block here is a mana distillery block, and OnTesselation
            // then adds no station mesh.
            if (Api.World.BlockAccessor.GetBlock(Pos) is not BlockStationManaDistilleryRM faucet) return null;

            if (modeldatas.TryGetValue(swappablematerial1 + "-" + swappablematerial2 + "-" + swappablematerial3 + "-" + swappablematerial4 + "-" + swappablematerial5, out meshData)) return meshData;

            // Generates the mesh once for each material combination and stores it under the same
            // dash-joined key it was looked up with.
            return modeldatas[swappablematerial1 + "-" + swappablematerial2 + "-" + swappablematerial3 + "-" + swappablematerial4 + "-" + swappablematerial5] = faucet.GenMesh(Api as ICoreClientAPI, swappablematerial1, swappablematerial2, swappablematerial3, swappablematerial4, swappablematerial5, null, tesselator);
        }

        private void OnGameTick500(float dt)
        {
            // The block type at the linked position sets the provider kind. If that block is none
            // of the three types, CurrentLinkedEssenceProvider keeps its previous value.
            if (ConnectedEssenceProviderPos != null)
            {
                //CHECK IF OBELISK
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, 0)) is BlockStationObeliskRM obelisk)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                    }
                }
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, 0)) is BlockStationCelestialPrismRM prism)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                    }
                }
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, 0)) is BlockStationDevouringVoidRM voidPrism)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                    }
                }
            }
            else
            {
                // Without a link the kind falls back to "none", which restores the default
                // material names below.
                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                {
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                }
            }

            // Each provider kind maps to a set of five materials. Only material1 is compared, so
            // the whole set is rewritten together when it differs. MarkDirty(true) still runs on
            // every tick in the matching branch.
            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
            {
                if (!swappablematerial1.Equals("obelisk-material1"))
                {
                    swappablematerial1 = "obelisk-material1";
                    swappablematerial2 = "obelisk-material2";
                    swappablematerial3 = "obelisk-material3";
                    swappablematerial4 = "obelisk-material4";
                    swappablematerial5 = "obelisk-material5";
                }
                MarkDirty(true);
            }
            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
            {
                if (!swappablematerial1.Equals("celestialprism-material1"))
                {
                    swappablematerial1 = "celestialprism-material1";
                    swappablematerial2 = "celestialprism-material2";
                    swappablematerial3 = "celestialprism-material3";
                    swappablematerial4 = "celestialprism-material4";
                    swappablematerial5 = "celestialprism-material5";
                }
                MarkDirty(true);
            }
            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
            {
                if (!swappablematerial1.Equals("devouringvoid-material1"))
                {
                    swappablematerial1 = "devouringvoid-material1";
                    swappablematerial2 = "devouringvoid-material2";
                    swappablematerial3 = "devouringvoid-material3";
                    swappablematerial4 = "devouringvoid-material4";
                    swappablematerial5 = "devouringvoid-material5";
                }
                MarkDirty(true);
            }
            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
            {
                if (!swappablematerial1.Equals("material1"))
                {
                    swappablematerial1 = "material1";
                    swappablematerial2 = "material2";
                    swappablematerial3 = "material3";
                    swappablematerial4 = "material4";
                    swappablematerial5 = "material5";
                }
                MarkDirty(true);
            }
        }

        private void OnGameTickEssenceProcessing(float dt)
        {
        }

        private void OnGameTickHighlights(float dt)
        {
            // Releasing sneak removes the current structure highlight for the local player within
            // half a second.
            if (Api.World.Side.IsClient())
            {
                IPlayer player = capi.World.Player;
                bool shouldHighlight = player.WorldData.EntityControls.ShiftKey;
                MultiblockStructure ms = msHighlighted;
                if (!shouldHighlight && ms != null)
                    ms.ClearHighlights(Api.World, player);
            }
        }

        private void ResetEssenceAndItemInfo()
        {
            // Nothing happens unless a recipe time is set. When it is, all infusion and processing
            // values go back to zero and the output amount goes to 1.
            if (EssenceInfusionTotalTimeToCompleteRecipe > 0)
            {
                EssenceInfusionTotalTimeToCompleteRecipe = 0;
                EssenceInfusionRequiredEssenceAmount = 0;
                EssenceInfusionOutputItemId = null;
                EssenceInfusionOutputAmount = 1;
                EssenceProcessingTimeCurrent = 0;
                EssenceProcessingTimeMax = 0;
                EssenceProcessingItemCost = 0;
                MarkDirty(true);
            }
        }

        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            // Sends the message packet only when called on the client. Calls on the server send
            // nothing.
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        private bool CanOutputItem(CollectibleObject targetCollectible, int amount)
        {
            // A slot qualifies if it already holds the same collectible with enough room, or if it
            // is empty and one stack can hold the amount. Space is never split across slots:
            // needing 10 with two slots of 5 free each gives false.
            foreach (int slotId in UsableOutputSlots)
            {
                ItemSlot slot = inventory[slotId];

                // If this slot already contains the item we want to stack into
                if (!slot.Empty && slot.Itemstack.Collectible == targetCollectible)
                {
                    int spaceLeft = targetCollectible.MaxStackSize - slot.Itemstack.StackSize;
                    if (spaceLeft >= amount)
                        return true;
                }
                // If this slot is empty
                else if (slot.Empty)
                {
                    if (targetCollectible.MaxStackSize >= amount)
                        return true;
                }
            }
            return false;
        }

        public virtual string ClassCode => InventoryClassName;

        /// <summary>
        /// Equals the inventory size of 64, so updateMeshes and the event-bus rebuild go through
        /// every slot.
        /// </summary>
        public virtual int DisplayedItems => Inventory.Count;

        public override TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // This indexer is the texture source that TesselateItem calls, and it relies on
                // nowTesselatingObj being set first.
                CollectibleObject coobj = nowTesselatingObj;
                Vintagestory.API.Common.Item item = coobj as Vintagestory.API.Common.Item;
                IDictionary<string, CompositeTexture> dict = item != null ? item.Textures : (coobj as Vintagestory.API.Common.Block).Textures;
                AssetLocation texturePath = null;

                // The lookup order is the item's own texture for the code, then its "all" texture,
                // then the shape's texture entry, and finally the code itself used as an asset
                // path.
                if (dict.TryGetValue(textureCode, out CompositeTexture tex))
                {
                    texturePath = tex.Baked.BakedName;
                }

                if (texturePath == null && dict.TryGetValue("all", out tex))
                {
                    texturePath = tex.Baked.BakedName;
                }

                if (texturePath == null) nowTesselatingShape?.Textures.TryGetValue(textureCode, out texturePath);

                if (texturePath == null) texturePath = new AssetLocation(textureCode);

                return getOrCreateTexPos(texturePath);
            }
        }

        protected TextureAtlasPosition getOrCreateTexPos(AssetLocation texturePath)
        {
            // Looks the texture up in the block atlas first, and adds it to the atlas if it is
            // missing.
            TextureAtlasPosition texpos = capi.BlockTextureAtlas[texturePath];

            if (texpos == null)
            {
                // When the texture cannot be inserted, a warning is logged and the atlas's
                // unknown-texture position is returned, so tesselation still finishes.
                if (!capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out _, out texpos))
                {
                    capi.World.Logger.Warning("For render in block " + Block.Code + ", item {0} defined texture {1}, no such texture found.", nowTesselatingObj.Code, texturePath);
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }

            return texpos;
        }

        protected virtual float[][] genTransformationMatrices()
        {
            // Builds four placement matrices, one for each of the first four slots.
            float[][] tfMatrices = new float[4][];
            for (int index = 0; index < 4; index++)
            {
                float dx = index % 2 == 0 ? 0.3125f : 0.6875f;
                float dy = 0.063125f;
                float dz = index > 1 ? 0.6875f : 0.3125f;

                int hashcode = GameMath.MurmurHash3Mod(Pos.X, Pos.Y + index * 50, Pos.Z, 30) - 15;
                if (Inventory[index]?.Itemstack?.Collectible?.Attributes?["randomizeInDisplayCase"].AsBool(true) == false) hashcode = 0;
                // Both offsets are set to 0.5 here, so the Translate(dx - 0.5, dy, dz - 0.5) below
                // only lifts the item by dy.
                dx = 0.5f;
                dz = 0.5f;
                Vec3f scale = new Vec3f(1f, 1f, 1f);
                float itemOffsetY = 0.67f;
                long rotY = 0;
                rotY = 45;
                // Blocks are scaled to a third of their size, and both items and blocks are turned
                // 45° about the vertical axis.
                if (Inventory[index].Itemstack?.Class == EnumItemClass.Block)
                {
                    scale = new Vec3f(0.33f, 0.33f, 0.33f);
                    itemOffsetY = 0.675f;
                    rotY = 45;
                }

                // The matrix translates, rotates, scales and translates back, so the model turns
                // about its own center column. An item ends up about 0.733 blocks high (0.67 +
                // 0.063125), and a block about 0.738.
                tfMatrices[index] = new Matrixf()
                    .Translate(0.5f, 0.0f + itemOffsetY, 0.5f)
                    .Translate(dx - 0.5f, dy, dz - 0.5f)
                    .RotateYDeg(rotY)
                    .Scale(scale.X, scale.Y, scale.Z)
                    .Translate(-0.5f, 0, -0.5f)
                .Values;
            }
            return tfMatrices;
        }

        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            // Slots 0, 1, 3 and 2 are listed in cyclic order, so a rotation moves each stack one
            // step around that ring.
            int[] rotatedIndices = new int[] { 0, 1, 3, 2 };
            float[] rotationBefore = new float[4];

            ITreeAttribute invtree = tree.GetTreeAttribute("inventory");
            inventory.FromTreeAttributes(invtree);

            ItemSlot[] stacks = new ItemSlot[4];
            // Whole quarter turns only. For example, 270° gives 3 steps and -90° gives -1, which
            // GameMath.Mod below turns into a valid index.
            int rotationSteps = (degreeRotation / 90) % 4;
            for (int i = 0; i < 4; i++)
            {
                rotationBefore[i] = tree.GetFloat("rotation" + i, 0);
                stacks[i] = inventory[i];
            }
            for (int i = 0; i < 4; i++)
            {
                // With 90° (1 step), slot 0 gets the old slot 2, slot 1 the old 0, slot 3 the old
                // 1, and slot 2 the old 3.
                int rotateFrom = GameMath.Mod(i - rotationSteps, 4);
                inventory[rotatedIndices[i]] = stacks[rotatedIndices[rotateFrom]];
            }

            // The rotated inventory is written back into the same tree, so the block entity that
            // loads the tree sees the rotated order.
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
        }

        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            // Only the client draws, and it needs an initialized Api.
            if (worldForResolving.Side == EnumAppSide.Client && Api != null)
            {
                updateMeshes();
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Called after receiving updated itemstacks or tree attributes
        /// </summary>
        public virtual void updateMeshes()
        {
            // Meshes are client-only, and the server skips all mesh work.
            if (Api == null || Api.Side == EnumAppSide.Server)
            {
                return;
            }

            if (DisplayedItems == 0)
            {
                return;
            }

            for (int index = 0; index < DisplayedItems; index++)
            {
                updateMesh(index);
            }

            // Matrices are rebuilt after the meshes, because their scale depends on whether each
            // slot holds a block or an item.
            tfMatrices = genTransformationMatrices();
        }

        /// <summary>
        /// Update the item mesh in this container by given index
        /// </summary>
        /// <param name="index"></param>
        protected virtual void updateMesh(int index)
        {
            if (Api == null || Api.Side == EnumAppSide.Server)
            {
                return;
            }

            ItemStack stack = Inventory[index].Itemstack;
            // Empty slots and stacks without a code get no mesh.
            if (stack == null || stack.Collectible?.Code == null)
            {
                return;
            }

            getOrCreateMesh(Inventory[index], index);
        }

        protected virtual string getMeshCacheKey(ItemSlot slot)
        {
            // A collectible that supplies its own contained mesh also supplies its cache key.
            // Otherwise the key is its code.
            IContainedMeshSource meshSource = slot.Itemstack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshSource != null)
            {
                return meshSource.GetMeshCacheKey(slot);
            }
            return slot.Itemstack.Collectible.Code + "";
        }

        protected Dictionary<string, MeshData> MeshCache
        {
            get
            {
                // One dictionary per ClassCode in the Api's object cache, so all stations with
                // this class code share display meshes by key.
                return ObjectCacheUtil.GetOrCreate(Api, "meshesDisplay-" + ClassCode, () => new Dictionary<string, MeshData>());
            }
        }

        protected MeshData getMesh(ItemSlot slot)
        {
            string key = getMeshCacheKey(slot);
            MeshCache.TryGetValue(key, out MeshData mesh);
            return mesh;
        }

        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            // A cache hit is returned as it is. Transforms are applied only once, before a mesh is
            // first stored.
            var mesh = getMesh(slot);
            if (mesh != null)
            {
                return mesh;
            }

            ItemStack stack = slot.Itemstack;
            IContainedMeshSource meshSource = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshSource != null)
            {
                mesh = meshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
            }

            if (mesh == null)
            {
                ICoreClientAPI capi = Api as ICoreClientAPI;

                if (stack.Class == EnumItemClass.Block)
                {
                    // Cloned so that the transforms below do not change the shared default block
                    // mesh.
                    mesh = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    // These must be set before TesselateItem, which reads textures back through
                    // this object's indexer.
                    nowTesselatingObj = stack.Collectible;
                    nowTesselatingShape = null;
                    if (stack.Item.Shape?.Base != null)
                    {
                        nowTesselatingShape = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                    }
                    capi.Tesselator.TesselateItem(stack.Item, out mesh, this);
                    // Every tesselated item is drawn in the blend, no-cull render pass.
                    mesh.RenderPassesAndExtraBits.Fill((short)EnumChunkRenderPass.BlendNoCull);
                }
            }

            // The collectible's own transform under AttributeTransformCode takes priority. The
            // "onDisplayTransform" attribute is used only when that code is "onshelfTransform".
            if (stack.Collectible.Attributes != null && stack.Collectible.Attributes[AttributeTransformCode].Exists)
            {
                ModelTransform tf = stack.Collectible.Attributes?[AttributeTransformCode].AsObject<ModelTransform>();
                tf.EnsureDefaultValues();
                mesh.ModelTransform(tf);
            }
            else if (AttributeTransformCode == "onshelfTransform" && stack.Collectible.Attributes?["onDisplayTransform"].Exists == true)
            {
                ModelTransform tf = stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
                tf.EnsureDefaultValues();
                mesh.ModelTransform(tf);
            }

            // Items with no shape, or with a voxelized texture, are tipped 90° about X, shrunk to
            // 0.33 and lowered by 7.5/16 = 0.46875 blocks.
            if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
            {
                mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), GameMath.PIHALF, 0, 0);
                mesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.33f, 0.33f, 0.33f);
                mesh.Translate(0, -7.5f / 16f, 0);
            }
            string key = getMeshCacheKey(slot);
            MeshCache[key] = mesh;
            return mesh;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Fetches or builds the station mesh for the current five materials.
            MeshData mesh = getMesh(tessThreadTesselator);


            // Only slot 0, the catalyst, is drawn, and only once updateMeshes has built the
            // matrices.
            for (int slot = 0; slot < 1; slot++)
            {
                if (!Inventory[slot].Empty && tfMatrices != null)
                {
                    mesher.AddMeshData(getMesh(Inventory[slot]), tfMatrices[slot]);
                }
            }

            if (mesh != null)
            {
                mesher.AddMeshData(mesh);
            }

            // Returning true tells the engine the block entity has drawn itself, so the block's
            // default mesh is not added.
            return true;
        }
    }
}
