/*
 * Runs a station block entity that holds an essence lacrima item in a 64-slot inventory, works out
 * from the item's code which essence alignment (none, neutral, light or dark) it supplies, and
 * draws the item over a base mesh whose nineteen material codes follow that alignment. Inventory
 * events and the periodic ticks set CurrentLinkedEssenceProvider, StoredEssenceCurrent and the
 * swappablematerial fields, and OnTesselation turns those fields into a cached base mesh plus the
 * item mesh. Initialize must run before the inventory is used, because it gives the inventory its
 * position-based id, loads the multiblock structure lists that Interact checks and highlights, and
 * registers the tick listeners. On the client, item meshes live in a dictionary shared through
 * ObjectCacheUtil and are rebuilt by updateMeshes whenever slots, saved state or transform-editor
 * events change. Materials, the leyline link and the provider strings are saved and restored
 * through tree attributes under matching keys.
 */
using Cairo;
using ProtoBuf;
using dravolor.src.common.block.station;
using dravolor.src.common.block.thaumicfoundry;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.items;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.extensions;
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
using Vintagestory.ServerMods;
using static System.Net.Mime.MediaTypeNames;
using static System.Reflection.Metadata.BlobBuilder;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Block entity for the essence nexus station; IRotatable lets world-edit rotations adjust
    /// MeshAngleRad through the OnTransformed overloads.
    /// </summary>
    public class BlockEntityStationEssenceNexusRM : BEMSEssenceProviderRM, IRotatable
    {
        /// <summary>
        /// Display transforms built by genTransformationMatrices; OnTesselation reads entry
        /// SlotEssenceLacrimaInput minus SelectionBoxIndexOffset, so the array must hold at least
        /// that many entries before the item is drawn.
        /// </summary>
        protected float[][] tfMatrices;

        /// <summary>
        /// Collectible being tesselated right now; the texture indexer reads it, so getOrCreateMesh
        /// sets it before calling TesselateItem.
        /// </summary>
        protected CollectibleObject nowTesselatingObj;

        private MeshData mesh;
        private string type;
        private string material;
        private float[] mat;
        /// <summary>
        /// Returns null when the block has no BEBehaviorAnimatable, so callers must check for null
        /// before use.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        public static string NAME { get; } = "BlockEntityStationEssenceNexusRM";
        public string PreviousLinkedEssenceProvider { get; set; }
        public string CurrentLinkedEssenceProvider { get; set; }
        public float MeshAngleRad { get; set; }

        /// <summary>
        /// Also part of the MeshCache key, so every entity with the same inventory class name
        /// shares one display-mesh dictionary.
        /// </summary>
        public virtual string ClassCode { get { return InventoryClassName; } }
        /// <summary>
        /// Always equal to the slot count (64 after construction), so updateMeshes walks every
        /// slot, not just the one that is drawn.
        /// </summary>
        public virtual int DisplayedItems { get { return Inventory.Count; } }
        /// <summary>
        /// Texture source passed to TesselateItem: it resolves a texture code to an atlas position
        /// for the object being tesselated.
        /// </summary>
        public override TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // Items and blocks keep texture maps on different types, so the object is checked
                // as an Item first and otherwise cast to Block.
                IDictionary<string, CompositeTexture> schem = ((nowTesselatingObj is Item item) ? item.Textures : (nowTesselatingObj as Block).Textures);
                AssetLocation texturePath = null;
                CompositeTexture tex;

                // Lookup order is the exact code, then the "all" entry, then the shape map held in
                // jj, and last the code used as a path; the first non-null hit wins.
                if (schem.TryGetValue(textureCode, out tex))
                {
                    texturePath = tex.Baked.BakedName;
                }

                // Fall back to all
                if (texturePath == null && schem.TryGetValue("all", out tex))
                {
                    // Only reached when the exact code was missing, so "all" covers items that
                    // give one texture for every face.
                    texturePath = tex.Baked.BakedName;
                }

                if (texturePath == null)
                {
                    // jj is set in getOrCreateMesh just before tesselation and may be null when
                    // the item has no base shape, hence the null-conditional.
                    jj?.Textures.TryGetValue(textureCode, out texturePath);
                }

                if (texturePath == null)
                {
                    // Last resort: the raw code becomes the asset path, and getOrCreateTexPos logs
                    // and substitutes the unknown texture if it does not exist.
                    texturePath = new AssetLocation(textureCode);
                }

                return getOrCreateTexPos(texturePath);
            }
        }
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "StationEssenceNexusContents";
        public virtual string DialogTitle => Lang.Get("Output");
        /// <summary>
        /// Builds a new array of indexes 0 through 63 on each access; TryPutInput checks the
        /// selection index against it.
        /// </summary>
        public int[] UsableSlots { get { var res = new int[64]; for (int i = 0; i < 64; i++) res[i] = i; return res; } }
        /// <summary>
        /// Indexes 11 through 18, the eight slots CanOutputItem searches for room for an output
        /// stack.
        /// </summary>
        public int[] UsableOutputSlots { get { var res = new int[8]; for (int i = 0; i < 8; i++) res[i] = 11 + i; return res; } }

        /// <summary>
        /// Subtracted from selection-box and slot indexes when mapping them to inventory slots;
        /// Initialize sets it to 0, so for now slot index equals selection index.
        /// </summary>
        public int SelectionBoxIndexOffset { get; set; }

        public float EssenceProcessingTimeCurrent { get; set; }
        public float EssenceProcessingTimeMax { get; set; }
        public float EssenceProcessingItemCost { get; set; }

        public float EssenceProviderAvailableEssenceAmount { get; set; }

        public int EssenceInfusionTotalTimeToCompleteRecipe{ get; set; }
        public string EssenceInfusionRequiredEssenceType{ get; set; }
        public int EssenceInfusionRequiredEssenceAmount{ get; set; }
        public string EssenceInfusionOutputItemId{ get; set; }
        public int EssenceInfusionOutputAmount{ get; set; }

        public int StoredEssenceCurrent{ get; set; }
        public int StoredEssenceMax{ get; set; }



        protected string EssenceNexusInventoryIDTextOnly => "essencenexusinventoryid";

        /// <summary>
        /// Public tunables kept as plain fields; the rendering code here uses its own constants in
        /// genTransformationMatrices.
        /// </summary>
        public float rotateDegrees = 0f;

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetY = 0.46f;
        public float GetModelOffsetZ = 0.02f;

        /// <summary>
        /// Material codes for the nineteen swappable parts (1 to 7 and 11 to 22); together they
        /// form the base-mesh cache key and are passed in this order to the block's GenMesh.
        /// </summary>
        public string swappablematerial1 = "material1";
        public string swappablematerial2 = "material2";
        public string swappablematerial3 = "material3";
        public string swappablematerial4 = "material4";
        public string swappablematerial5 = "material5";
        public string swappablematerial6 = "material6";
        public string swappablematerial7 = "material7";
        public string swappablematerial11 = "material11";
        public string swappablematerial12 = "material12";
        public string swappablematerial13 = "material13";
        public string swappablematerial14 = "material14";
        public string swappablematerial15 = "material15";
        public string swappablematerial16 = "material16";
        public string swappablematerial17 = "material17";
        public string swappablematerial18 = "material18";
        public string swappablematerial19 = "material19";
        public string swappablematerial20 = "material20";
        public string swappablematerial21 = "material21";
        public string swappablematerial22 = "material22";

        /// <summary>
        /// SlotInput and SlotManaTransfer both point at slot 0; the lacrima lives in slot 1, which
        /// every render and essence method reads.
        /// </summary>
        public int SlotInput = 0;
        public int SlotManaTransfer = 0;
        public int SlotEssenceLacrimaInput = 1;
        public int SlotManaPotionInput = 2;

        /// <summary>
        /// The inventory has to exist before FromTreeAttributes can run, which may happen before
        /// Initialize, so it is created here and not in Initialize.
        /// </summary>
        public BlockEntityStationEssenceNexusRM()
        {
            // The slot count is set before the inventory is built, because the slot count is
            // passed into the InventoryGeneric constructor.
            MaxSlots = 64;
            // Every slot, output slots 11 to 18 included, is created as an
            // ItemSlotEssenceNexusInput.
            inventory = new InventoryGeneric(MaxSlots, null, null, (id, self) => new ItemSlotEssenceNexusInput(self));
            // Hooks are attached once per instance; OnSlotModified is what turns inventory edits
            // into provider changes and mesh rebuilds.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        /// <summary>
        /// Sets up the inventory identity, multiblock structure lists and timers; the provider
        /// fields are reset to none here, so values loaded earlier from the tree are replaced.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            this.capi = api as ICoreClientAPI;

            // With an offset of 0, selection box 1 maps straight to the lacrima slot 1.
            SelectionBoxIndexOffset = 0;

            // Both provider fields start equal, so the first processing tick sees no change until
            // a lacrima sets a new provider.
            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
            PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;

            inventory.Pos = Pos;
            // The inventory id includes the block position, e.g. a block at 100, 5, 200 gets
            // "essencenexusinventoryid-100/5/200", so each nexus keeps its own inventory.
            inventory.LateInitialize(EssenceNexusInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);




            // Four optional attribute arrays, one per school (alteration, invocation, enchantment,
            // conjuration); a missing key leaves that list as it was.
            JsonObject attributes = Block.Attributes;
            if (attributes != null)
            {
                if (attributes["multiblockStructuresAlteration"].Exists)
                {
                    // Each array entry is deserialized into a MultiblockStructure and run through
                    // InitForUse(0) before it is stored, so Interact can call InCompleteBlockCount
                    // on it directly.
                    var structuresalteration = Block.Attributes["multiblockStructuresAlteration"].AsArray();

                    foreach (JsonObject jsonstructure in structuresalteration)
                    {
                        MultiblockStructure ms = jsonstructure.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListAlteration.Add(ms);
                    }
                }

                if (attributes["multiblockStructuresInvocation"].Exists)
                {
                    var structuresInvocation = Block.Attributes["multiblockStructuresInvocation"].AsArray();

                    foreach (JsonObject jsonstructure in structuresInvocation)
                    {
                        MultiblockStructure ms = jsonstructure.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListInvocation.Add(ms);
                    }
                }

                if (attributes["multiblockStructuresEnchantment"].Exists)
                {
                    var structuresEnchantment = Block.Attributes["multiblockStructuresEnchantment"].AsArray();

                    foreach (JsonObject jsonstructure in structuresEnchantment)
                    {
                        MultiblockStructure ms = jsonstructure.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListEnchantment.Add(ms);
                    }
                }

                if (attributes["multiblockStructuresConjuration"].Exists)
                {
                    var structuresConjuration = Block.Attributes["multiblockStructuresConjuration"].AsArray();

                    foreach (JsonObject jsonstructure in structuresConjuration)
                    {
                        MultiblockStructure ms = jsonstructure.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListConjuration.Add(ms);
                    }
                }
            }



            // Despite its name, OnGameTick500 fires every 100 ms and keeps the provider, stored
            // essence and material codes in step with the lacrima slot.
            RegisterGameTickListener(OnGameTick500, 100);

            // Every 500 ms, resets infusion data when the leyline link is gone or the provider has
            // changed.
            RegisterGameTickListener(OnGameTickEssenceProcessing, 500);



            if (api.World.Side == EnumAppSide.Client)
            {
                // Highlight clearing reads the local player's keys, so it is only registered on
                // the client.
                RegisterGameTickListener(OnGameTickHighlights, 500);
            }

            // The third argument sets a 500 ms start delay before the first 1000 ms call.
            RegisterGameTickListener(OnGameTick1000ms, 1000, 500);

            if (capi != null)
            {
                // Item meshes are built here on the client so the first tesselation already finds
                // them in MeshCache.
                updateMeshes();

                // Only the client listens to the event bus; OnBlockRemoved and OnBlockUnloaded
                // remove the same handler.
                api.Event.RegisterEventBusListener(OnEventBusEvent);
            }
        }

        /// <summary>
        /// Reacts to three transform-editing events by throwing away the cached meshes of this
        /// nexus's items and building them again, so changed model transforms show up.
        /// </summary>
        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            // Any other bus event returns at once, before any world or inventory access.
            if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms") return;

            if (capi == null) return;
            if (Inventory.Empty) return;

            EntityPos plrPos = capi.World.Player.Entity.Pos;
            // Only nexuses within 20 blocks of the local player rebuild, which limits the work
            // when many are loaded.
            if (Pos.DistanceTo(plrPos.X, plrPos.Y, plrPos.Z) > 20) return;

            // Keys come from getMeshCacheKey, so removing one also clears the mesh for the same
            // item in every other nexus sharing MeshCache.
            for (int i = 0; i < DisplayedItems; i++)
            {
                if (!Inventory[i].Empty)
                {
                    string key = getMeshCacheKey(Inventory[i]);
                    MeshCache.Remove(key);
                }
            }

            // getOrCreateMesh finds the entries gone and builds fresh meshes, then MarkDirty(true)
            // asks for a retesselation that uses them.
            updateMeshes();

            MarkDirty(true);
        }

        /// <summary>
        /// Builds the hover text: players without the unlock flag see only one message; others see
        /// the link count, optional leyline details, lacrima essence and a warning for an input
        /// with no recipe.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Both the attribute's existence and its boolean value are checked; a missing
            // attribute counts as locked.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {

                if (Block != null)
                {
                    var i = 0;
                    // Only one leyline link is tracked, so the count is 0 or 1.
                    if (LeylineBlockPosConnectedStation1 != null) { i += 1; }

                    // At one link the "full" text is added after the count; at 0 just the count is
                    // shown.
                    if (i == 1)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations")
                                        + " " + i + " "
                                        + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations")
                                        + " " + i);
                    }
                    dsc.AppendLine("================================");

                    // Leyline details appear only while the player sneaks and a link exists.
                    if (forPlayer.Entity.Controls.Sneak && i > 0)
                    {
                        AddLeylineInfoToInfoBox(LeylineBlockPosConnectedStation1, dsc);

                        dsc.AppendLine("================================");
                    }

                    // Reads slot 1 with the offset removed, the same slot HasEssenceLacrima and
                    // OnTesselation use.
                    if (inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencenexus-noessencelacrima"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencenexus-essencelacrimastoredamount",
                                        GetStoredCurrentEssence(), GetStoredMaxEssence()));
                    }
                }


                dsc.AppendLine("================================");

                // A required essence amount of 0 with an item in slot 0 is shown as an invalid
                // item, meaning no recipe data was set for it.
                if (!inventory[SlotInput].Empty)
                {
                    // EssenceInfusionRequiredEssenceAmount is also 0 after
                    // ResetEssenceAndItemInfo, so a reset shows the warning as well.
                    if (EssenceInfusionRequiredEssenceAmount == 0)
                    {
                        dsc.AppendLine("<font color=\"#ff8484\">Invalid item.</font>");
                    }
                }
            }   

        }

        /// <summary>
        /// Appends the linked block's name, its distance rounded to one decimal, and its
        /// coordinates; a null position adds nothing.
        /// </summary>
        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            if (posIn != null)
            {
                // The name is taken from whatever block sits at the stored position now, so a
                // replaced block shows its new name.
                dsc.AppendLine("  <font color=\"#DEB887\">[ "
                    + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos((int)posIn.X, (int)posIn.Y, (int)posIn.Z))
                    .GetPlacedBlockName(Api.World, new BlockPos((int)posIn.X, (int)posIn.Y, (int)posIn.Z)))
                    + " ]</font> "
                    + (Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1)).ToString() + "m");

                // X and Z are shown relative to the map centre and Y as stored: with MapSizeX
                // 1024000, X 512100 shows as 100.
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" +
                                            (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) + ", " +
                                            (posIn.Y) + ", " +
                                            (posIn.Z - Api.World.BlockAccessor.MapSizeZ / 2) +
                                            "</font>");
            }
        }

        /// <summary>
        /// Restores inventory, material codes, leyline link and provider strings; on the client it
        /// also rebuilds item meshes so loaded or synced contents draw at once.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // The inventory sub-tree is read into the existing inventory object, which is why the
            // constructor builds it first.
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            if (Api != null)
            {
                // Resolving stacks needs a world, so it only runs once Api is set; before
                // Initialize it is skipped.
                inventory.AfterBlocksLoaded(Api.World);
            }

            // A missing key falls back to the plain default code, the same value set when no
            // lacrima is present.
            swappablematerial1 = tree.GetString("material1", "material1");
            swappablematerial2 = tree.GetString("material2", "material2");
            swappablematerial3 = tree.GetString("material3", "material3");
            swappablematerial4 = tree.GetString("material4", "material4");
            swappablematerial5 = tree.GetString("material5", "material5");
            swappablematerial6 = tree.GetString("material6", "material6");
            swappablematerial7 = tree.GetString("material7", "material7");
            swappablematerial11 = tree.GetString("material11", "material11");
            swappablematerial12 = tree.GetString("material12", "material12");
            swappablematerial13 = tree.GetString("material13", "material13");
            swappablematerial14 = tree.GetString("material14", "material14");
            swappablematerial15 = tree.GetString("material15", "material15");
            swappablematerial16 = tree.GetString("material16", "material16");
            swappablematerial17 = tree.GetString("material17", "material17");
            swappablematerial18 = tree.GetString("material18", "material18");
            swappablematerial19 = tree.GetString("material19", "material19");
            swappablematerial20 = tree.GetString("material20", "material20");
            swappablematerial21 = tree.GetString("material21", "material21");
            swappablematerial22 = tree.GetString("material22", "material22");

            // The null default leaves the link unset when ToTreeAttributes did not write it.
            LeylineBlockPosConnectedStation1 = TreeAttributeUtil.GetVec3i(tree, "blockentity-nexus-leylineblockpos-station1_rm", null);

            // No fallback is given for either provider key; the key names must match those written
            // in ToTreeAttributes.
            CurrentLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm");
            PreviousLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm");

            if (Api != null)
            {
                // Meshes and redraws matter only on the client; the server only keeps the restored
                // data.
                if (Api.Side == EnumAppSide.Client)
                {
                    MarkDirty(true);
                    updateMeshes();
                }
            }
        }

        /// <summary>
        /// Writes the same keys FromTreeAttributes reads; changing a key on one side alone would
        /// lose that value on reload.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;

            tree.SetString("material1", swappablematerial1);
            tree.SetString("material2", swappablematerial2);
            tree.SetString("material3", swappablematerial3);
            tree.SetString("material4", swappablematerial4);
            tree.SetString("material5", swappablematerial5);
            tree.SetString("material6", swappablematerial6);
            tree.SetString("material7", swappablematerial7);
            tree.SetString("material11", swappablematerial11);
            tree.SetString("material12", swappablematerial12);
            tree.SetString("material13", swappablematerial13);
            tree.SetString("material14", swappablematerial14);
            tree.SetString("material15", swappablematerial15);
            tree.SetString("material16", swappablematerial16);
            tree.SetString("material17", swappablematerial17);
            tree.SetString("material18", swappablematerial18);
            tree.SetString("material19", swappablematerial19);
            tree.SetString("material20", swappablematerial20);
            tree.SetString("material21", swappablematerial21);
            tree.SetString("material22", swappablematerial22);

            // The link is written only when present, so a nexus with no link stores no key and
            // loads back as null.
            if (LeylineBlockPosConnectedStation1 != null)
            {
                TreeAttributeUtil.SetVec3i(tree, "blockentity-nexus-leylineblockpos-station1_rm", LeylineBlockPosConnectedStation1);
            }

            // Provider strings are saved under keys that start with the arclight furnace prefix;
            // FromTreeAttributes reads these exact keys.
            tree.SetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm", CurrentLinkedEssenceProvider);
            tree.SetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm", PreviousLinkedEssenceProvider);
        }

        private void OnInvOpened(IPlayer player)
        {
            
        }

        /// <summary>
        /// On close, removes any structure highlight for this player on the client, drops the
        /// dialog reference, rebuilds meshes and flags the chunk for saving.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                // msHighlighted is only set by Interact in test mode, so it may be null here.
                msHighlighted?.ClearHighlights(Api.World, player);
            }
            invDialog?.Dispose();
            invDialog = null;
            // Rebuilding here picks up items moved through the dialog without a separate slot
            // event.
            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Runs on every slot change: it refreshes Block, and for the lacrima slot it sets the
        /// provider or, when emptied, unlinks the connected furnace; it then rebuilds meshes and
        /// flags the chunk.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            // Block is fetched again from the world so code reading Block.Code afterwards sees the
            // block now at this position.
            Block = Api.World.BlockAccessor.GetBlock(Pos);

            // Only slot 1 is checked without the offset; other slots skip straight to the mesh
            // refresh.
            if (slot == SlotEssenceLacrimaInput)
            {
                ItemSlot stack = inventory[slot];
                if (stack.Empty)
                {
                    // Clearing the provider makes OnGameTickEssenceProcessing stop at its none
                    // check until a new lacrima is inserted.
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();

                    if (LeylineBlockPosConnectedStation1 != null)
                    {
                        // Only a linked arclight furnace is reset; any other block entity at that
                        // position is left as it is.
                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(LeylineBlockPosConnectedStation1.X, 
                            LeylineBlockPosConnectedStation1.Y,
                            LeylineBlockPosConnectedStation1.Z)) is BlockEntityStationArclightFurnaceRM co)
                        {
                            co.ResetEssenceAndItemInfo();
                            // Spawns the disconnect effect at the linked block so players see the
                            // link drop.
                            RMHelpers.SendPacketSpellEffectBlockPos(Api.World, LeylineBlockPosConnectedStation1.AsBlockPos, 
                                3f,
                                EParticleSpellEffects.toolresonatordisconnect.ToString());
                        }
                    }
                }
                else
                {
                    // The provider comes from a substring match on the code path: neutral is
                    // tested first, then light, then dark, and the first match wins; a path with
                    // none of them keeps the previous provider.
                    ItemStack itst = stack.Itemstack;
                    CollectibleObject co = itst.Collectible;
                    AssetLocation al = co.Code;
                    string tempPath = al.Path;

                    if (co != null && al != null && tempPath != null) 
                    {
                        if (tempPath.Contains(ELinkedEssenceProvider.neutral.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                        }else if (tempPath.Contains(ELinkedEssenceProvider.light.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                        }
                        else if (tempPath.Contains(ELinkedEssenceProvider.dark.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                        }
                    }
                }
            }

            // Runs for every slot, so any inventory change refreshes the display and marks the
            // chunk modified.
            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Fixed stack limit returned to callers; it is not passed to the inventory here.
        /// </summary>
        public int getInventoryStackLimit()
        {
            return 64;
        }

        /// <summary>
        /// Returns false when the player holds a resonator, basic wand or spellcasting tool so the
        /// tool's own handling runs, and true for an empty hand or any other item.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // Magic-unlock is checked first, so locked players get the message even when holding a
            // tool.
            if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM 
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM 
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return false; // The Wand should send the player to the GUI.
            }

            // Past the tool check, both an empty hand and any other held item give true.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                return true;
            }else if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
            {
                return false; // The Wand should send the player to the GUI.
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Handles the lacrima socket: with an empty hand it takes the item out, otherwise it tries
        /// to insert the held stack and plays a place sound on success.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // Unlike OnPlayerRightClick, this check lists the proto wand instead of the basic
            // wand, so a basic wand in hand reaches the socket logic.
            if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return false; // The Wand should send the player to the GUI.
            }

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            ItemStack stack = slot.Itemstack;
            // The raw selection box index is compared below; TryTake and TryPutInput subtract the
            // offset themselves.
            int num = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;

            // Only selection box 1 does anything; every other box falls through to false.
            if (blockSel.SelectionBoxIndex == SlotEssenceLacrimaInput)
            {
                // The active hotbar slot decides the action: empty means take, filled means
                // insert.
                if (slot.Empty)
                {
                    return TryTake(byPlayer, blockSel);
                }
                else
                {
                    AssetLocation sound = slot.Itemstack?.Block?.Sounds?.Place?.Location;
                    // The sound is read before the put, since the held stack may be fully moved
                    // and gone afterward; blocks without a place sound use the default build
                    // sound.
                    if (TryPutInput(slot, blockSel, byPlayer))
                    {
                        Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the held stack into the selected slot if that slot is in range 0 to 63 and empty;
        /// an occupied slot is never merged or swapped.
        /// </summary>
        private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int num = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;
            // An index outside 0 to 63 (e.g. after a nonzero offset makes it negative) rejects the
            // put.
            if (!UsableSlots.Contains(num))
            {
                return false;
            }

            ItemSlot currentInputSlot = inventory[num];
            if (currentInputSlot.Empty)
            {
                // Asks to move the whole held quantity; only a positive moved count counts as
                // success.
                int moved = slot.TryPutInto(Api.World, currentInputSlot, slot.StackSize);
                if (moved > 0)
                {
                    updateMeshes();
                    MarkDirty(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the selected slot into the player's inventory, dropping what does not fit at the
        /// player's feet.
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int num = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;

            // A negative index, possible when the offset exceeds the selection index, is rejected
            // before indexing.
            if (num < 0)
            {
                return false;
            }

            if (!inventory[num].Empty)
            {
                // The whole stack leaves the slot, so the socket is always emptied even if the
                // player cannot carry it all.
                ItemStack stack = inventory[num].TakeOutWhole();
                // The sound plays only when the give succeeds; a failed give gets no sound, but
                // the stack is still dropped below.
                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    AssetLocation sound = stack.Block?.Sounds?.Place?.Location;
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer);
                }

                // StackSize is checked after the give, so whatever the player's inventory did not
                // accept is spawned at the player's position plus 0.5 on each axis.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, new Vec3d((double)byPlayer.Entity.Pos.X + 0.5, (double)byPlayer.Entity.Pos.Y + 0.5, (double)byPlayer.Entity.Pos.Z + 0.5));
                }

                updateMeshes();
                MarkDirty(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the three processing values into a tree under thaumic workbench keys for a dialog
        /// to read.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm", EssenceProcessingTimeCurrent);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingitemcost_rm", EssenceProcessingItemCost);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
        }

        /// <summary>
        /// On removal, unregisters the client event listener and, if a leyline link exists and a
        /// block entity is still there, plays the disconnect effect at it.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // Matches the registration in Initialize so the removed entity no longer gets
            // event-bus calls.
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);

            // The effect needs a block entity at the linked position; an empty position gets no
            // effect.
            if (LeylineBlockPosConnectedStation1 != null)
            {
                if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(LeylineBlockPosConnectedStation1.X,
                            LeylineBlockPosConnectedStation1.Y,
                            LeylineBlockPosConnectedStation1.Z)) != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, LeylineBlockPosConnectedStation1.AsBlockPos,
                                3f,
                                EParticleSpellEffects.toolresonatordisconnect.ToString());
                }
            }
        }

        public override  void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        /// <summary>
        /// Unregistering here as well as in OnBlockRemoved covers chunk unloads, which do not go
        /// through removal.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
        }

        /// <summary>
        /// Checks the multiblock structure for this block's school: shift-interact highlights the
        /// least incomplete variant, and a complete structure returns true only when the hand is
        /// empty.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            List<MultiblockStructure> msListTemp = new List<MultiblockStructure>();

            // The school comes from a substring of the block code, tested in order conjuration,
            // enchantment, invocation, alteration; a school with an empty or null list is skipped,
            // and no match returns false.
            if (Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null 
                && msPossibleListConjuration.Count > 0)
            {
                msListTemp = msPossibleListConjuration;
            }
            else if (Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null 
                && msPossibleListEnchantment.Count > 0)
            {
                msListTemp = msPossibleListEnchantment;
            }
            else if (Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null 
                && msPossibleListInvocation.Count > 0)
            {
                msListTemp = msPossibleListInvocation;
            }
            else if (Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null 
                && msPossibleListAlteration.Count > 0)
            {
                msListTemp = msPossibleListAlteration;
            }
            else
            {
                return false;
            }

            // Are we just testing?
            bool testOnly = byPlayer.WorldData.EntityControls.ShiftKey;


            
            
            // One count per candidate variant; numExcessOrDeficient feeds the choice below, and it
            // stays all zeros when not in test mode.
            int[] numExcessOrDeficientBlocks = new int[msListTemp.Count];
            int[] numExcessOrDeficient = new int[msListTemp.Count];


            // Stays 0 outside test mode, so the check further down reads element 0 of a zeroed
            // array and goes to the else branch.
            int leastCompleteStructure = 0;
            BlockPos poss = Pos;

            if (testOnly)
            {
                // The callback runs once per mismatched block, so wrongDirectionCount ends as the
                // number of mismatches the structure reports.
                for (int i = 0; i < msListTemp.Count; i++)
                {
                    int wrongDirectionCount = 0;
                    
                    int structuresCount = msListTemp[i].InCompleteBlockCount(Api.World, Pos, (haveBlock, wantLoc) =>
                    {
                        wrongDirectionCount++;
                    });
                    
                    numExcessOrDeficient[i] = structuresCount;
                    numExcessOrDeficientBlocks[i] = wrongDirectionCount;


                }

                // Picks the variant with the fewest incomplete blocks; strict less-than keeps the
                // earliest on ties, e.g. counts 4, 2, 2 pick index 1.
                int lowestCount = int.MaxValue;
                for (int i = 0; i < msListTemp.Count; i++)
                {
                    if (numExcessOrDeficient[i] < lowestCount)
                    {
                        lowestCount = numExcessOrDeficient[i];
                        leastCompleteStructure = i;
                    }
                }


                // A complete best variant (count 0) leaves msHighlighted unchanged, so an old
                // highlight is cleared below and none is drawn.
                if (numExcessOrDeficient[leastCompleteStructure] > 0)
                {
                    msHighlighted = msListTemp[leastCompleteStructure];
                }
            }




            // An incomplete structure in test mode: the client highlights the missing parts of the
            // chosen variant, and the call reports false.
            if (testOnly && numExcessOrDeficient[leastCompleteStructure] > 0)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, poss);
                }
                return false;
            }
            else
            {
                // Reached for a plain interact or a complete structure; any old highlight is
                // removed on the client.
                if (Api.Side == EnumAppSide.Client)
                {
                    msHighlighted?.ClearHighlights(Api.World, byPlayer);
                }

                // A plain interact returns false here without checking the structure.
                if (!testOnly)
                {
                    return false;
                }

                // Test mode with a complete structure: an empty hand returns true, a held item
                // returns false.
                var slot = byPlayer.InventoryManager.ActiveHotbarSlot;

                if (slot.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rewrites block codes in a structure's BlockNumbers by wildcard replacement; codes for
        /// which WildCardReplace returns null keep their original key.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> materialSwaps = new Dictionary<AssetLocation, AssetLocation>();

            // New keys are gathered first because a dictionary cannot be changed while it is being
            // enumerated.
            foreach (KeyValuePair<AssetLocation, int> val in ms.BlockNumbers)
            {
                AssetLocation wildCardReplacedCode = WildcardUtil.WildCardReplace(val.Key, search, replace);

                if (wildCardReplacedCode != null)
                {
                    materialSwaps.Add(val.Key, wildCardReplacedCode);
                }
            }

            // Keys are renamed one at a time; if two old codes map to the same new code, the later
            // rename overwrites the earlier count.
            foreach (KeyValuePair<AssetLocation, AssetLocation> val in materialSwaps)
            {
                ChangeKeyInDict(ms.BlockNumbers, val.Key, val.Value);
            }
        }

        /// <summary>
        /// Moves a value from oldKey to newKey and returns false, changing nothing, when oldKey is
        /// absent.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            if (!dict.Remove(oldKey, out TValue value))
            {
                return false;
            }

            // The indexer is used so an existing newKey is overwritten instead of throwing.
            dict[newKey] = value;
            return true;
        }





        /// <summary>
        /// Shared per Api through ObjectCacheUtil under
        /// "meshesDisplay-StationEssenceNexusContents", so meshes for the same item are reused
        /// across every nexus.
        /// </summary>
        protected Dictionary<string, MeshData> MeshCache => ObjectCacheUtil.GetOrCreate(Api, "meshesDisplay-" + ClassCode, () => new Dictionary<string, MeshData>());

        /// <summary>
        /// Finds the atlas position, inserting the texture into the block atlas if it is not there
        /// yet; on failure it logs a warning and returns the unknown-texture position so
        /// tesselation can still finish.
        /// </summary>
        protected TextureAtlasPosition getOrCreateTexPos(AssetLocation texturePath)
        {
            TextureAtlasPosition texpos = capi.BlockTextureAtlas[texturePath];
            // The direct lookup runs first so textures already in the atlas are not inserted
            // again.
            if (texpos == null && !capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out var _, out texpos))
            {
                capi.World.Logger.Warning("For render in block " + Block.Code + ", item {0} defined texture {1}, no such texture found.", nowTesselatingObj.Code, texturePath);
                return capi.BlockTextureAtlas.UnknownTexturePosition;
            }
            return texpos;
        }

        /// <summary>
        /// Returns the cached display mesh for a slot or builds one: first through the item's own
        /// mesh source, then a cloned default block mesh, then item tesselation, followed by the
        /// collectible's transform attribute.
        /// </summary>
        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            // A cache hit returns at once, so transform changes apply only after the key is
            // removed, as OnEventBusEvent does.
            if (getMesh(slot) is MeshData mesh)
            {
                return mesh;
            }

            MeshData meshData = null;
            ItemStack stack = slot.Itemstack;

            // Collectibles that provide their own contained mesh skip default tesselation
            // entirely.
            IContainedMeshSource meshsource = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshsource != null)
            {
                meshData = meshsource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
            }

            if (meshData == null)
            {
                ICoreClientAPI capi = Api as ICoreClientAPI;

                if (stack.Class == EnumItemClass.Block)
                {
                    // The default block mesh is cloned because the transform below changes the
                    // mesh in place.
                    meshData = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    // Both fields must be set before TesselateItem, because it calls back into
                    // this object's texture indexer, which reads them.
                    nowTesselatingObj = stack.Collectible;
                    jj = null;
                    if (stack.Item.Shape?.Base != null)
                    {
                        jj = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                    }

                    // This entity is passed as the texture source, so texture codes resolve
                    // through the indexer above.
                    capi.Tesselator.TesselateItem(stack.Item, out meshData, this);

                    meshData.RenderPassesAndExtraBits.Fill((short)2);   // Alpha tested
                }
            }

            // Perform model transforms
            if (stack.Collectible.Attributes != null && stack.Collectible.Attributes[AttributeTransformCode].Exists)
            {
                // The transform attribute named by AttributeTransformCode wins;
                // EnsureDefaultValues fills any fields it leaves out before it is applied.
                ModelTransform transform = stack.Collectible.Attributes?[AttributeTransformCode].AsObject<ModelTransform>(null);
                transform.EnsureDefaultValues();

                meshData.ModelTransform(transform);
            }
            else if (AttributeTransformCode == "onshelfTransform" && stack.Collectible.Attributes?["onDisplayTransform"].Exists == true)
            {
                // shelvable defaults to ondisplay transform
                ModelTransform transform = stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
                transform.EnsureDefaultValues();

                meshData.ModelTransform(transform);
            }

            // The mesh is stored under the same key getMesh reads, so OnTesselation finds it by
            // slot.
            string key = getMeshCacheKey(slot);
            MeshCache[key] = meshData;
            return meshData;
        }





        /// <summary>
        /// Builds four display matrices; each one moves the item by (0, 0.353125, 0.185), rotates
        /// it 270 degrees about X around the block centre and scales it by 1.25.
        /// </summary>
        protected virtual float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[4][];
            for (int index = 0; index < 4; index++)
            {
                float posx = (float)index % 2 == 0 ? 0.3125f : 0.6875f;
                float posy = 0.063125f;
                float posz = (float)index > 1 ? 0.6875f : 0.3125f;

                int hashCode = GameMath.MurmurHash3Mod(Pos.X, Pos.Y + index * 50, Pos.Z, 30) - 15;
                
                if (Inventory[index]?.Itemstack?.Collectible?.Attributes?["randomizeInDisplayCase"].AsBool(true) == false)
                {
                    hashCode = 0;
                }

                // These assignments replace the per-index positions set above, so every index gets
                // the same offset.
                posx = 0;
                posz = 0.185f;
                Vec3f size = new Vec3f(1.25f, 1.25f, 1.25f);
                float posyIncrease = (float)0.29;
                
                // Translate by 0.5 on X and Z, rotate and scale, then translate back, so rotation
                // and scale pivot on the block's centre column and not its corner.
                tfMatrices[index] = new Matrixf().Translate(posx, posy + posyIncrease, posz)
                    .Translate(0.5f, 0, 0.5f)
                    .RotateXDeg(270)
                    .Scale(size.X, size.Y, size.Z)
                    .Translate(-0.5f, 0, -0.5f)
                    .Values;
            }

            return tfMatrices;
        }

        /// <summary>
        /// Client-only rebuild and redraw after new tree data, guarded so it does nothing before
        /// Initialize.
        /// </summary>
        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            if (worldForResolving.Side == EnumAppSide.Client && Api != null)
            {
                updateMeshes();
                MarkDirty(redrawOnClient: true);
            }
        }

        /// <summary>
        /// Client only: builds a mesh for every occupied slot, then recomputes the display
        /// matrices; an inventory of size 0 skips both.
        /// </summary>
        public virtual void updateMeshes()
        {
            if (Api == null || Api.Side == EnumAppSide.Server) return;

            // tfMatrices is only set after at least one slot exists, so OnTesselation skips the
            // item while it is null.
            if (DisplayedItems == 0) { return; }

            for (int index = 0; index < DisplayedItems; index++)
            {
                updateMesh(index);
            }

            // Matrices are recomputed after the meshes on every call, though their values do not
            // depend on the inventory.
            tfMatrices = genTransformationMatrices();
        }

        /// <summary>
        /// Builds the mesh for one slot; empty slots and collectibles without a code are skipped.
        /// </summary>
        protected virtual void updateMesh(int index)
        {
            if (Api == null || Api.Side == EnumAppSide.Server) return;

            var tmpStack = Inventory[index].Itemstack;
            if (tmpStack != null)
            {
                var tmpColl = tmpStack.Collectible;
                // Collectibles that have no code are skipped, since getMeshCacheKey builds its key
                // from the code.
                if (tmpColl?.Code == null)
                    return;

                getOrCreateMesh(Inventory[index], index);
            }
        }

        /// <summary>
        /// Key for MeshCache: a mesh source's own key if the collectible provides one, else the
        /// collectible code, else "dravolor:rot" when the slot or stack is missing.
        /// </summary>
        protected virtual string getMeshCacheKey(ItemSlot slot)
        {
            string defaultKey = "dravolor:rot";

            IContainedMeshSource meshsource = slot?.Itemstack?.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshsource != null)
            {
                return meshsource.GetMeshCacheKey(slot);
            }

            // Keys by collectible code, so two stacks of one item share a mesh regardless of their
            // attributes.
            return slot?.Itemstack?.Collectible?.Code.ToString() ?? defaultKey;
        }

        /// <summary>
        /// World-edit rotation: subtracts the rotation in radians from the stored angle and writes
        /// it back, e.g. 0 rotated by 90 degrees gives about -1.5708.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            // Reads the angle from the tree, not the field, so the tree value is the one adjusted.
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// Schematic-import overload; the id mappings and flip axis are unused and only the angle
        /// is adjusted, as in the overload above.
        /// </summary>
        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// Returns the base station mesh for the current material codes, generating it through the
        /// block's GenMesh on a cache miss; null when the block here is not an essence nexus block.
        /// </summary>
        private MeshData getMesh(ITesselatorAPI tesselator)
        {
            // This cache is shared by every nexus and keyed only by the nineteen material codes,
            // so all nexuses with the same alignment reuse one mesh.
            var cache = ObjectCacheUtil.GetOrCreate(Api, "blockEssenceNexusBlockMeshes", () => new Dictionary<string, MeshData>());
            MeshData mesh = null;

            // The block is fetched from the world, not from Block, so a replaced block yields null
            // and nothing is drawn.
            var block = Api.World.BlockAccessor.GetBlock(Pos) as BlockStationEssenceNexusRM;

            if (block == null)
            {
                return null;
            }

            // meshes of differing parts indexed by their ingredient codes
            if (cache.TryGetValue(swappablematerial1 + "-"+ swappablematerial2 + "-"+ swappablematerial3 + "-"
                + swappablematerial4 + "-"+ swappablematerial5 + "-"+ swappablematerial6 + "-"+ swappablematerial7 + "-"
                + swappablematerial11 + "-"+ swappablematerial12 + "-"+ swappablematerial13 + "-"+ swappablematerial14 + "-"
                + swappablematerial15 + "-"+ swappablematerial16 + "-"+ swappablematerial17 + "-"+ swappablematerial18 + "-"
                + swappablematerial19 + "-"+ swappablematerial20 + "-"+ swappablematerial21 + "-"+ swappablematerial22, out mesh))
            {
                return mesh;
            }



            // The key is the nineteen codes joined by hyphens, e.g. all defaults give
            // "material1-material2-...-material22"; the GenMesh result is stored and returned in
            // one expression.
            return cache[swappablematerial1 + "-" + swappablematerial2 + "-" + swappablematerial3 + "-"
                + swappablematerial4 + "-" + swappablematerial5 + "-" + swappablematerial6 + "-" + swappablematerial7 + "-"
                + swappablematerial11 + "-" + swappablematerial12 + "-" + swappablematerial13 + "-" + swappablematerial14 + "-"
                + swappablematerial15 + "-" + swappablematerial16 + "-" + swappablematerial17 + "-" + swappablematerial18 + "-"
                + swappablematerial19 + "-" + swappablematerial20 + "-" + swappablematerial21 + "-" + swappablematerial22] 
                = block.GenMesh(Api as ICoreClientAPI, swappablematerial1, swappablematerial2, swappablematerial3,
                               swappablematerial4, swappablematerial5, swappablematerial6, swappablematerial7,
                               swappablematerial11, swappablematerial12, swappablematerial13, swappablematerial14,
                               swappablematerial15, swappablematerial16, swappablematerial17, swappablematerial18,
                               swappablematerial19, swappablematerial20, swappablematerial21, swappablematerial22, null, tesselator);
        }

        /// <summary>
        /// Looks up an already built display mesh for a slot without creating one; returns null on
        /// a miss.
        /// </summary>
        protected MeshData getMesh(ItemSlot slot)
        {
            string meshKey = getMeshCacheKey(slot);
            MeshCache.TryGetValue(meshKey, out MeshData mesh);

            return mesh;
        }

        /// <summary>
        /// Adds the lacrima item with its display matrix, then the material-based base mesh, and
        /// returns true so the engine does not add the block's default mesh as well.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Fetched first, but added after the item mesh.
            MeshData mesh = getMesh(tessThreadTesselator);

            // Only the lacrima slot is drawn, using the matrix with the same index as that slot.
            ItemSlot targetSlot = Inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];
            if (!targetSlot.Empty && tfMatrices != null)
            {
                MeshData meshClone = getMesh(targetSlot);
                if (meshClone != null)
                {
                    // A clone is passed so the mesher never holds the shared cached instance.
                    mesher.AddMeshData(meshClone.Clone(), tfMatrices[SlotEssenceLacrimaInput - SelectionBoxIndexOffset], 1);
                }
                else
                {
                    Api.Logger.Warning("EssenceNexus: getMesh() returned null for item {0}", targetSlot.Itemstack?.Collectible?.Code);
                }

            }

            if (mesh != null)
            {
                // The base mesh is also cloned because the same cached mesh is shared by all
                // nexuses.
                mesher.AddMeshData(mesh.Clone(), 1);
            }

            return true;
        }

        

        /// <summary>
        /// Re-derives the provider and stored essence from the lacrima slot, then sets all nineteen
        /// material codes to match HasEssenceLacrima; only material1 is compared to decide whether
        /// to rewrite the set.
        /// </summary>
        private void OnGameTick500(float dt)
        {
            // Reads slot 1 directly, without the offset used by the render code.
            ItemSlot stack = inventory[SlotEssenceLacrimaInput];
            if (stack.Empty)
            {
                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();

                // An empty slot zeroes the cached essence figure as well as clearing the provider.
                StoredEssenceCurrent = 0;
            }
            else
            {
                ItemStack itst = stack.Itemstack;
                CollectibleObject co = itst.Collectible;
                AssetLocation al = co.Code;
                string tempPath = al.Path;

                if (co != null && al != null && tempPath != null)
                {
                    if (tempPath.Contains(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                    }
                    else if (tempPath.Contains(ELinkedEssenceProvider.light.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                    }
                    else if (tempPath.Contains(ELinkedEssenceProvider.dark.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                    }
                }

                // Keeps StoredEssenceCurrent in step with the attribute on the item, which
                // UpdateStoredEssenceOnItemLacrima changes.
                if (StoredEssenceCurrent != GetStoredEssenceOnItemLacrima(itst))
                {
                    StoredEssenceCurrent = GetStoredEssenceOnItemLacrima(itst);
                }
            }


            // HasEssenceLacrima returns 1, 2 or 3 for neutral, light or dark and 0 otherwise, so
            // exactly one of these four blocks runs per tick.
            if (HasEssenceLacrima() == 1)
            {
                if (!swappablematerial1.Equals("neutral-material1")){
                    swappablematerial1 = "neutral-material1";
                    swappablematerial2 = "neutral-material2";
                    swappablematerial3 = "neutral-material3";
                    swappablematerial4 = "neutral-material4";
                    swappablematerial5 = "neutral-material5";
                    swappablematerial6 = "neutral-material6";
                    swappablematerial7 = "neutral-material7";
                    swappablematerial11 = "neutral-material11";
                    swappablematerial12 = "neutral-material12";
                    swappablematerial13 = "neutral-material13";
                    swappablematerial14 = "neutral-material14";
                    swappablematerial15 = "neutral-material15";
                    swappablematerial16 = "neutral-material16";
                    swappablematerial17 = "neutral-material17";
                    swappablematerial18 = "neutral-material18";
                    swappablematerial19 = "neutral-material19";
                    swappablematerial20 = "neutral-material20";
                    swappablematerial21 = "neutral-material21";
                    swappablematerial22 = "neutral-material22";
                }

                // MarkDirty runs on every tick in each branch, even when the codes were already
                // correct.
                MarkDirty(true);
            }
            if (HasEssenceLacrima() == 2)
            {
                if (!swappablematerial1.Equals("light-material1"))
                {
                    swappablematerial1 = "light-material1";
                    swappablematerial2 = "light-material2";
                    swappablematerial3 = "light-material3";
                    swappablematerial4 = "light-material4";
                    swappablematerial5 = "light-material5";
                    swappablematerial6 = "light-material6";
                    swappablematerial7 = "light-material7";
                    swappablematerial11 = "light-material11";
                    swappablematerial12 = "light-material12";
                    swappablematerial13 = "light-material13";
                    swappablematerial14 = "light-material14";
                    swappablematerial15 = "light-material15";
                    swappablematerial16 = "light-material16";
                    swappablematerial17 = "light-material17";
                    swappablematerial18 = "light-material18";
                    swappablematerial19 = "light-material19";
                    swappablematerial20 = "light-material20";
                    swappablematerial21 = "light-material21";
                    swappablematerial22 = "light-material22";
                }
                MarkDirty(true);
            }
            if (HasEssenceLacrima() == 3)
            {
                if (!swappablematerial1.Equals("dark-material1"))
                {
                    swappablematerial1 = "dark-material1";
                    swappablematerial2 = "dark-material2";
                    swappablematerial3 = "dark-material3";
                    swappablematerial4 = "dark-material4";
                    swappablematerial5 = "dark-material5";
                    swappablematerial6 = "dark-material6";
                    swappablematerial7 = "dark-material7";
                    swappablematerial11 = "dark-material11";
                    swappablematerial12 = "dark-material12";
                    swappablematerial13 = "dark-material13";
                    swappablematerial14 = "dark-material14";
                    swappablematerial15 = "dark-material15";
                    swappablematerial16 = "dark-material16";
                    swappablematerial17 = "dark-material17";
                    swappablematerial18 = "dark-material18";
                    swappablematerial19 = "dark-material19";
                    swappablematerial20 = "dark-material20";
                    swappablematerial21 = "dark-material21";
                    swappablematerial22 = "dark-material22";
                }
                MarkDirty(true);
            }

            // No recognised lacrima: codes return to their defaults, matching the
            // FromTreeAttributes fallbacks.
            if (HasEssenceLacrima() == 0)
            {
                if (!swappablematerial1.Equals("material1"))
                {
                    swappablematerial1 = "material1";
                    swappablematerial2 = "material2";
                    swappablematerial3 = "material3";
                    swappablematerial4 = "material4";
                    swappablematerial5 = "material5";
                    swappablematerial6 = "material6";
                    swappablematerial7 = "material7";
                    swappablematerial11 = "material11";
                    swappablematerial12 = "material12";
                    swappablematerial13 = "material13";
                    swappablematerial14 = "material14";
                    swappablematerial15 = "material15";
                    swappablematerial16 = "material16";
                    swappablematerial17 = "material17";
                    swappablematerial18 = "material18";
                    swappablematerial19 = "material19";
                    swappablematerial20 = "material20";
                    swappablematerial21 = "material21";
                    swappablematerial22 = "material22";
                }
                MarkDirty(true);
            }

        }

        /// <summary>
        /// Clears infusion data when the leyline link is missing, and whenever the provider differs
        /// from the one last seen.
        /// </summary>
        private void OnGameTickEssenceProcessing(float dt)
        {
            // With no link, reset runs every tick, but ResetEssenceAndItemInfo returns early
            // unless a recipe time is set.
            if (LeylineBlockPosConnectedStation1 == null)
            {
                ResetEssenceAndItemInfo();
            }
            else
            {
                // With a link but no provider, nothing runs, so PreviousLinkedEssenceProvider
                // keeps its old value.
                if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                {
                    return;
                }

                // Previous is updated only here, so a switch such as light to dark resets data
                // once and then matches.
                if (PreviousLinkedEssenceProvider != CurrentLinkedEssenceProvider)
                {
                    ResetEssenceAndItemInfo();
                    PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;
                }
            }
        }

        /// <summary>
        /// Client-side: removes structure highlights whenever the local player is not holding
        /// shift, so they last only while shift is held.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (Api.World.Side.IsClient())
            {
                IPlayer player = capi.World.Player;
                bool testOnly = player.WorldData.EntityControls.ShiftKey;
                if (!testOnly)
                {
                    msHighlighted?.ClearHighlights(Api.World, player);
                }
            }
        }

        private void OnGameTick1000ms(float dt)
        {

        }



        // client-side animation
        private void OnClientGameTick(float dt)
        {

            if (Api.World.Side.IsClient())
            {
                // flow control: engine for client-side animation control.
                if (Block != null)
                {
                    if (HasEssenceLacrima() != 0)
                    {

                        if (Api?.World != null)
                        {
                            BEBehaviorAnimatable bea = GetBehavior<BEBehaviorAnimatable>();
                            BlockEntityAnimationUtil beau = bea.animUtil;
                            if (animUtil == null)
                            {
                                return;
                            }
                            
                            if (!beau.activeAnimationsByAnimCode.ContainsKey("spin"))
                            {
                                RMReferences.Logger("-------------------------- start: clientside anim");
                                animUtil.StartAnimation(new AnimationMetaData()
                                {
                                    Animation = "spin",
                                    Code = "spin",
                                    AnimationSpeed = 0.05f,
                                    EaseInSpeed = 10000f,
                                    EaseOutSpeed = 10000f,
                                    Weight = 1f,
                                    BlendMode = EnumAnimationBlendMode.AddAverage
                                });
                            }
                        }


                    }
                    

                    if (HasEssenceLacrima() == 0)
                    {
                        BEBehaviorAnimatable bea = GetBehavior<BEBehaviorAnimatable>();
                        BlockEntityAnimationUtil beau = bea.animUtil;
                        if (animUtil == null)
                        {
                            return;
                        }
                        if (beau.activeAnimationsByAnimCode.ContainsKey("spin"))
                        {
                            RMReferences.Logger("-------------------------- stop: clientside anim");
                            animUtil.StopAnimation("spin");
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Clears recipe progress and requirements; the check on total time means it only changes
        /// data and marks dirty when a recipe was active.
        /// </summary>
        private void ResetEssenceAndItemInfo()
        {
            if (EssenceInfusionTotalTimeToCompleteRecipe > 0)
            {
                EssenceInfusionTotalTimeToCompleteRecipe = 0;
                EssenceInfusionRequiredEssenceAmount = 0;
                EssenceInfusionOutputItemId = null;
                // The output amount goes back to 1, not 0.
                EssenceInfusionOutputAmount = 1;
                EssenceProcessingTimeCurrent = 0;
                EssenceProcessingTimeMax = 0;
                EssenceProcessingItemCost = 0;
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Sends the message packet only when called on the client; on the server this does
        /// nothing.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }



        /// <summary>
        /// True if any output slot 11 to 18 can take the amount: a slot holding the same
        /// collectible needs that much free space, an empty slot needs MaxStackSize of at least the
        /// amount.
        /// </summary>
        private bool CanOutputItem(CollectibleObject targetCollectible, int amount)
        {
            foreach (var slid in UsableOutputSlots)
            {
                var slot = inventory[slid];
                // Slots holding a different collectible are skipped, e.g. MaxStackSize 64 with 60
                // stored leaves 4, too few for 5, so the search continues.
                if (!slot.Empty && slot.Itemstack.Collectible == targetCollectible)
                {
                    var spaceLeft = targetCollectible.MaxStackSize - slot.Itemstack.StackSize;
                    if (spaceLeft >= amount) return true;
                }
                else if (slot.Empty)
                {
                    if (targetCollectible.MaxStackSize >= amount) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 1, 2 or 3 when the lacrima slot holds an ItemEssenceLacrimaRM whose second code
        /// part is neutral, light or dark, and 0 for an empty slot, another item or any other part.
        /// </summary>
        public int HasEssenceLacrima()
        {
            int num = 0;

            if (!inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty)
            {
                var itemSlot1 = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];

                if (itemSlot1.Itemstack.Item is ItemEssenceLacrimaRM)
                {
                    // Unlike the substring match in OnSlotModified, this needs the second code
                    // part to equal the provider name exactly.
                    string str = itemSlot1.Itemstack.Collectible.FirstCodePart(1);
                    if (str.Equals(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        num = 1;
                    }
                    else if (str.Equals(ELinkedEssenceProvider.light.ToString()))
                    {
                        num = 2;
                    }
                    else if (str.Equals(ELinkedEssenceProvider.dark.ToString()))
                    {
                        num = 3;
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// Reads the stored essence attribute of the lacrima stack; an empty slot or a missing
        /// attribute gives 0.
        /// </summary>
        public int GetStoredCurrentEssence()
        {
            int num = 0;

            if (!inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty)
            {
                var itemSlot1 = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Itemstack;

                num = itemSlot1.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
            }

            return num;
        }

        /// <summary>
        /// Capacity is the config maximum when any item sits in the slot and 0 when empty, whatever
        /// the item's type.
        /// </summary>
        public int GetStoredMaxEssence()
        {
            int num = 0;
            ItemSlot itemSlot1 = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];

            if (!itemSlot1.Empty)
            {
                num = DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE;
            }

            return num;
        }

        /// <summary>
        /// Subtracts amountIn from the stored essence attribute of the lacrima in slot 1; a
        /// negative amountIn raises it, and an empty slot does nothing.
        /// </summary>
        public void UpdateStoredEssenceOnItemLacrima(int amountIn)
        {
            ItemSlot stack = inventory[SlotEssenceLacrimaInput];
            if (!stack.Empty)
            {
                ItemStack itst = stack.Itemstack;
                CollectibleObject co = itst.Collectible;
                AssetLocation al = co.Code;
                string tempPath = al.Path;

                int iEssenceCurrent = itst.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);

                // The attribute is changed on the stack itself; StoredEssenceCurrent picks up the
                // new value on the next OnGameTick500.
                itst.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", (iEssenceCurrent - amountIn));
            }
        }

        /// <summary>
        /// Reads the stored essence attribute from any stack, giving 0 when the attribute is
        /// missing.
        /// </summary>
        public int GetStoredEssenceOnItemLacrima(ItemStack itemstackIn)
        {
            return (itemstackIn.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0));
        }

    }
}
