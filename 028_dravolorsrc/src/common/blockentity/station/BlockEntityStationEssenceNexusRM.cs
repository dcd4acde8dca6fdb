/*
 * Runs a station block entity that holds one essence crystal in inventory slot 1 and reads the
 * essence stored in that crystal's stack attributes. Linked consumer machines draw from it through
 * TryConsumeStoredEssence on the server. A 100 ms tick works out the provider type and a material
 * set from the crystal. Those material strings both choose the block mesh and form its cache key,
 * so swapping the crystal changes the drawn look. Slot changes, interactions and received state
 * call updateMeshes on the client, which caches item meshes and builds the matrices OnTesselation
 * uses to place the crystal. Shift-interacting compares the surroundings with multiblock layouts
 * loaded from block attributes in Initialize and highlights the missing parts of the closest one.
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
using System.Timers;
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

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Takes the provider side of the essence link from BEMSEssenceProviderRM and overrides
    /// TryConsumeStoredEssence. It implements IRotatable through the two OnTransformed overloads,
    /// so a rotated placement carries its mesh angle.
    /// </summary>
    public class BlockEntityStationEssenceNexusRM : BEMSEssenceProviderRM, IRotatable
    {
        public static string NAME { get; } = "BlockEntityStationEssenceNexusRM";

        // MESH
        protected float[][] tfMatrices;
        /// <summary>
        /// Set just before an item is tessellated in getOrCreateMesh. The texture indexer reads it
        /// to find the texture map, so it must point at the collectible being tessellated at that
        /// moment.
        /// </summary>
        protected CollectibleObject nowTesselatingObj;
        /// <summary>
        /// The cached shape of the item being tessellated; the texture indexer falls back to its textures.
        /// </summary>
        protected Shape kw;
        MeshData mesh;
        private string type;
        private string material;
        private float[] mat;
        /// <summary>
        /// Resolved on every access, and null when the block has no animatable behavior.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        #region Variables
        //
        //variables
        //
        public string PreviousLinkedEssenceProvider { get; set; }
        /// <summary>
        /// Holds an ELinkedEssenceProvider name: "none" with no crystal, otherwise "neutral",
        /// "light" or "dark" as found in the crystal's code path. The processing tick compares it
        /// with PreviousLinkedEssenceProvider, and any difference resets the infusion state.
        /// </summary>
        public string CurrentLinkedEssenceProvider { get; set; }
        /// <summary>
        /// Changed here only by OnTransformed, and kept in radians.
        /// </summary>
        public float MeshAngleRad { get; set; }
        /// <summary>
        /// Also names the shared item mesh cache, so every block entity with this inventory class
        /// name uses one dictionary under "meshesDisplay-StationEssenceNexusContents".
        /// </summary>
        public virtual string ClassCode
        {
            get { return InventoryClassName; }
        }
        /// <summary>
        /// Equals the inventory size of 64, so mesh updates and cache invalidation walk every slot
        /// and not only the crystal slot.
        /// </summary>
        public virtual int DisplayedItems
        {
            get { return Inventory.Count; }
        }
        //
        //FIELDS
        //
        public float rotateDegrees = 0;
        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetY = 0.46f;
        public float GetModelOffsetZ = 0.02f;
        //MATERIALS


        public string swappablematerial1 = "material1";
        /// <summary>
        /// These swappablematerial strings go to the block's GenMesh and are joined into the block
        /// mesh cache key. OnGameTick500 rewrites all of them to a neutral-, light- or dark-
        /// prefixed set, or back to these unprefixed defaults. They are saved under keys material1
        /// to material22.
        /// </summary>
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

        //
        //METHODS
        //
        // override texture source to provide special item entity textures
        //  this allows us to reuse ingot and plate item models
        //
        public override TextureAtlasPosition this[string textureCode]
        {
            // Texture lookup order: the texture for this code on the item or block being
            // tessellated, then its "all" texture, then the entry for this code in kw's Textures,
            // and last the code itself read as an asset location. Only the item branch of
            // getOrCreateMesh passes this object to TesselateItem, so nowTesselatingObj is an Item
            // whenever the tessellator asks.
            get
            {
                Item item = nowTesselatingObj as Item;
                // Anything that is not an Item is cast to Block, so the lookup needs
                // nowTesselatingObj to be one of the two.
                IDictionary<string, CompositeTexture> texSource = item != null ? item.Textures : (nowTesselatingObj as Block).Textures;

                AssetLocation texturePath = null;

                // get texture path of item ingreds or result
                if (texSource.TryGetValue(textureCode, out CompositeTexture tex))
                {
                    texturePath = tex.Baked.BakedName;
                }

                // get texture path of wildcard key
                if (texturePath == null && texSource.TryGetValue("all", out tex))
                {
                    texturePath = tex.Baked.BakedName;
                }

                // get texture path from shape texture source
                if (texturePath == null) kw?.Textures.TryGetValue(textureCode, out texturePath);

                // Fall back to unknown texture (item will appear as a marker block)
                if (texturePath == null) texturePath = new AssetLocation(textureCode);

                // Yields an atlas position, inserting the texture into the block atlas on first
                // use through getOrCreateTexPos.
                return getOrCreateTexPos(texturePath) ;
            }
        }


        #region ClassSlots

        //
        // INVENTORY
        //
        public int SlotInput = 0;
        /// <summary>
        /// SlotInput and SlotManaTransfer both point at slot 0, the slot GetBlockInfo checks for an
        /// invalid item.
        /// </summary>
        public int SlotManaTransfer = 0;
        /// <summary>
        /// The crystal slot. The constructor gives this index alone an ItemSlotEssenceNexusInput,
        /// and every essence read, the crystal mesh and the interaction box use it.
        /// </summary>
        public int SlotEssenceLacrimaInput = 1;
        public int SlotManaPotionInput = 2;

        // Inventory
        public override InventoryBase Inventory => inventory;
        /// <summary>
        /// Also serves as ClassCode, and so names the shared item mesh cache.
        /// </summary>
        public override string InventoryClassName => "StationEssenceNexusContents";
        public virtual string DialogTitle => Lang.Get("Output");
        /// <summary>
        /// Builds a fresh array from 0 to 63 on each access, so TryPutInput accepts any index that
        /// maps into the 64-slot inventory.
        /// </summary>
        public int[] UsableSlots
        {
            get
            {
                int[] arr = new int[64];
                for (int i = 0; i < 64; i++)
                {
                    arr[i] = i;
                }
                return arr;
            }
        }

        /// <summary>
        /// Builds eight indices, each i + 11, so they run from 11 to 18; i = 7 gives 18.
        /// </summary>
        public int[] UsableOutputSlots
        {
            get
            {
                int[] arr = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    arr[i] = i + 11;
                }
                return arr;
            }
        }


        #endregion

        protected string EssenceNexusInventoryIDTextOnly { get; } = "essencenexusinventoryid";
        /// <summary>
        /// Subtracted from selection-box indices to get inventory indices. Initialize sets it to 0,
        /// so box 1 maps to slot 1. OnTesselation uses the same subtraction to index tfMatrices,
        /// which has only four entries, so the result must stay between 0 and 3.
        /// </summary>
        public int SelectionBoxIndexOffset { get; set; }
        /// <summary>
        /// These three processing figures are written to a dialog tree by SetDialogValues and
        /// cleared by ResetEssenceAndItemInfo.
        /// </summary>
        public float EssenceProcessingTimeCurrent { get; set; }
        public float EssenceProcessingTimeMax { get; set; }
        public float EssenceProcessingItemCost { get; set; }
        public float EssenceProviderAvailableEssenceAmount { get; set; }
        /// <summary>
        /// ResetEssenceAndItemInfo reads a value above zero as a recipe in progress. At zero it
        /// leaves all infusion fields alone.
        /// </summary>
        public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }
        public string EssenceInfusionRequiredEssenceType { get; set; }
        /// <summary>
        /// GetBlockInfo reports the item in slot 0 as invalid while this is 0.
        /// </summary>
        public int EssenceInfusionRequiredEssenceAmount { get; set; }
        public string EssenceInfusionOutputItemId { get; set; }
        public int EssenceInfusionOutputAmount { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Creates the 64-slot inventory through a slot factory: index 1 becomes the crystal input
        /// slot and every other index an ItemSlotOutput. The modified, closed and opened handlers
        /// are attached once here for the life of the object.
        /// </summary>
        public BlockEntityStationEssenceNexusRM()
        {
            MaxSlots = 64;
            inventory = new InventoryGeneric(MaxSlots, null, null, (id, inv) =>
            {
                if (id == SlotEssenceLacrimaInput)
                {
                    return new ItemSlotEssenceNexusInput(inv);
                }
                else
                {
                    return new ItemSlotOutput(inv);
                }
            });

            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }
        #endregion

        #region foundational events
        /// <summary>
        /// Order matters. base.Initialize sets Api and Block, which the attribute reads and tick
        /// listeners below depend on. The provider names get their defaults before any tick
        /// compares them.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {

            base.Initialize(api);
            // capi stays null on the server, and later client-only branches test exactly that.
            capi = api as ICoreClientAPI;
            SelectionBoxIndexOffset = 0;

            if (string.IsNullOrEmpty(CurrentLinkedEssenceProvider) == true)
            {
                // A new block, or a save without the key, arrives here with a null string. Setting
                // "none" gives the tick's string comparisons a value to call Equals on.
                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
            }
            if (string.IsNullOrEmpty(PreviousLinkedEssenceProvider) == true)
            {
                // Starting Previous equal to Current means the first processing tick sees no
                // change and does not reset.
                PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;
            }

            inventory.Pos = this.Pos;
            // The inventory id includes the position, for example essencenexusinventoryid-10/64/-3
            // for a block at 10, 64, -3, so each placed nexus has its own id.
            inventory.LateInitialize(EssenceNexusInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);


            // Each of the four attribute keys holds an array of layouts. Each entry is
            // deserialized, prepared with InitForUse(0) and added to that school's list, and
            // Interact later picks the list by block code.
            if (Block.Attributes != null)
            {
                if (Block.Attributes["multiblockStructuresAlteration"].Exists == true)
                {
                    var jarray = Block.Attributes["multiblockStructuresAlteration"].AsArray();
                    foreach (var item in jarray)
                    {
                        var mstructure = item.AsObject<MultiblockStructure>(null);
                        mstructure.InitForUse(0);
                        msPossibleListAlteration.Add(mstructure);
                    }
                }
                if (Block.Attributes["multiblockStructuresInvocation"].Exists == true)
                {
                    var jarray = Block.Attributes["multiblockStructuresInvocation"].AsArray();
                    foreach (var item in jarray)
                    {
                        var mstructure = item.AsObject<MultiblockStructure>(null);
                        mstructure.InitForUse(0);
                        msPossibleListInvocation.Add(mstructure);
                    }
                }
                if (Block.Attributes["multiblockStructuresEnchantment"].Exists == true)
                {
                    var jarray = Block.Attributes["multiblockStructuresEnchantment"].AsArray();
                    foreach (var item in jarray)
                    {
                        var mstructure = item.AsObject<MultiblockStructure>(null);
                        mstructure.InitForUse(0);
                        msPossibleListEnchantment.Add(mstructure);
                    }
                }
                if (Block.Attributes["multiblockStructuresConjuration"].Exists == true)
                {
                    var jarray = Block.Attributes["multiblockStructuresConjuration"].AsArray();
                    foreach (var item in jarray)
                    {
                        var mstructure = item.AsObject<MultiblockStructure>(null);
                        mstructure.InitForUse(0);
                        msPossibleListConjuration.Add(mstructure);
                    }
                }

            }


            //-------------------------------------------------
            // #2: initial setup
            //-------------------------------------------------

            RegisterGameTickListener(OnGameTick500, 100);

            // OnGameTick500 is registered just above at a 100 ms interval despite its name.
            // Essence processing runs every 500 ms on both sides.
            RegisterGameTickListener(OnGameTickEssenceProcessing, 500);
            // Highlights are only drawn on the client, so their cleanup tick runs there alone.
            if (Api.World.Side.IsClient()) { RegisterGameTickListener(OnGameTickHighlights, 500); }

            // Runs every second after a 500 ms initial delay.
            RegisterGameTickListener(OnGameTick1000ms, 1000, 500); //not really needed


            if (capi != null) // meshes
            {
                // Builds the item meshes and the crystal matrices once now, so the first
                // tessellation already has them.
                updateMeshes();
                // Listens at priority 0.5 for the transform-editing events handled in
                // OnEventBusEvent.
                api.Event.RegisterEventBusListener(OnEventBusEvent, 0.5);
            }



        }
        /// <summary>
        /// Reacts only to the three transform-editor events, because an edited transform changes
        /// how cached item meshes must be built. Blocks more than 20 blocks from the player skip
        /// the work. For each occupied slot it removes that item's cache entry, then rebuilds and
        /// redraws, so the next tessellation uses the edited transform.
        /// </summary>
        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms")
            {
                // do not (yet) care about the others
                return;
            }

            // Only refresh if near player
            if (capi == null || Inventory.Empty) return;
            var plrpos = capi.World.Player.Entity.Pos;
            // Straight-line distance from this block to the player; a player 25 blocks away makes
            // it return here.
            if (Pos.DistanceTo(plrpos.X, plrpos.Y, plrpos.Z) > 20f) return;

            // Force mesh rebuild for all slots (invalidates cache)
            for (int i = 0; i < DisplayedItems; i++)
            {
                if (!Inventory[i].Empty)
                {
                    string cachekey = getMeshCacheKey(Inventory[i]);
                    // MeshCache is shared by every nexus under the same class code. Removing a key
                    // here also makes other nexus blocks holding that item rebuild its mesh on
                    // their next update.
                    MeshCache.Remove(cachekey);
                }
            }

            updateMeshes();
            MarkDirty(true);
        }
        #endregion

        #region NODE overrides

        // wandwork
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Players without the unlock flag, whether it is absent or false, see only the
            // incomprehension line and none of the base info.
            if (!(forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }


            base.GetBlockInfo(forPlayer, dsc);

            if (Block != null)
            {
                // With the offset at 0 this reads slot 1, the crystal slot.
                if (inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty == true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencenexus-noessencelacrima"));
                }
                else
                {
                    // Shows stored essence over maximum, for example 350 and 1000 when the
                    // crystal's attribute holds 350 and the config maximum is 1000.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencenexus-essencelacrimastoredamount", GetStoredCurrentEssence(), GetStoredMaxEssence()));
                }
            }
            dsc.AppendLine("================================");
            // An item in slot 0 with no required essence amount set is reported as invalid.
            if (inventory[SlotInput].Empty == false && EssenceInfusionRequiredEssenceAmount == 0)
            {
                dsc.AppendLine("<font color=\"#ff8484\">Invalid item.</font>");
            }

        }
        /// <summary>
        /// Restores the inventory, the nineteen material strings and both provider names from the
        /// keys ToTreeAttributes writes. Missing material keys fall back to the unprefixed
        /// defaults.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // AfterBlocksLoaded needs a world, so it runs only once Api has been set.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }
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

            // These keys carry the arclightfurnace prefix and must stay identical to the ones in
            // ToTreeAttributes, or saved provider names are not found. A missing key yields null.
            CurrentLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm");
            PreviousLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm");

            // On the client, received state redraws the block and rebuilds item meshes for the new
            // inventory.
            if (Api != null && Api.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
                updateMeshes();
            }

        }
        /// <summary>
        /// The inventory goes into a subtree under "inventory", the same subtree FromTreeAttributes
        /// reads back.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;

            // RM that must be done after the base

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

            tree.SetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm", CurrentLinkedEssenceProvider);
            tree.SetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm", PreviousLinkedEssenceProvider);
        }
        #endregion


        #region invstuff
        private void OnInvOpened(IPlayer player)
        {
        }     

        /// <summary>
        /// On the client this clears any multiblock highlight left by Interact. It then disposes
        /// the dialog, rebuilds item meshes and marks the chunk modified, so the changed inventory
        /// is saved with it.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                // Copied to a local, and the null check and the call both use that copy.
                var highlighted = msHighlighted;
                if (highlighted != null)
                {
                    highlighted.ClearHighlights(Api.World, player);
                }
            }

            
            invDialog?.Dispose(); invDialog = null;
            updateMeshes();

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        #endregion

        #region UPDATE METHODS

        //
        // GENERIC / INVENTORY
        //
        #region Basic shit
        private void OnSlotModified(int slot)
        {
            // Block is read again from the world on every slot change, before the slot is
            // inspected.
            this.Block = Api.World.BlockAccessor.GetBlock(this.Pos);
            // Only the crystal slot affects the provider link; changes to other slots just rebuild
            // meshes below.
            if (slot == SlotEssenceLacrimaInput)
            {
                ItemSlot itemslot = this.inventory[slot];
                if (itemslot.Empty)
                {
                    // An emptied crystal slot drops the link to "none" at once, without waiting
                    // for the next tick.
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();

                    // Only the server resets consumers, so each reset and particle spawn happens
                    // once, and MarkDirty(true) sends the consumer's new state to clients.
                    if (Api.Side == EnumAppSide.Server)
                    {
                        foreach (var itempos in ConnectedEssenceConsumerPositions)
                        {
                            if (itempos == null) { continue; }

                            // Positions are rebuilt in this block's dimension, so consumers are
                            // looked up in the same dimension as the nexus.
                            BlockPos targetpos = new BlockPos(itempos.X, itempos.Y, itempos.Z, this.Pos.dimension);
                            BlockEntity bentity = Api.World.BlockAccessor.GetBlockEntity(targetpos);
                            BEMSEssenceConsumerRM consumer = bentity as BEMSEssenceConsumerRM;

                            if (consumer == null) { continue; }

                            // Only arclight furnaces are actually reset; see
                            // ResetConnectedConsumer.
                            ResetConnectedConsumer(consumer);

                            // Spawns the disconnect particle effect at each consumer's position.
                            RMHelpers.RunBlockParticleSpawning(Api.World, targetpos.X, targetpos.Y, targetpos.Z, EParticleSpellEffects.toolresonatordisconnect.ToString(), 3);
                            consumer.MarkDirty(true);
                        }
                    }

                }
                else
                {
                    ItemStack itemstack = itemslot.Itemstack;
                    CollectibleObject collobject = itemstack.Collectible;
                    AssetLocation assloc = collobject.Code;
                    string path = assloc.Path;

                    if (collobject != null && assloc != null && path != null)
                    {
                        // The first match wins, checked in the order neutral, light, dark. A path
                        // such as essencelacrima-light fails the neutral test and sets "light". A
                        // path that matches none keeps the previous value.
                        if (path.Contains(ELinkedEssenceProvider.neutral.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();

                        }
                        else if (path.Contains(ELinkedEssenceProvider.light.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                        }
                        else if (path.Contains(ELinkedEssenceProvider.dark.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                        }
                    }
                }
            }

            // Runs for every slot change, then the chunk is marked modified so it gets saved.
            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        public int getInventoryStackLimit()
        {
            return 64;
        }
        #endregion

        //
        // WORLD INTERACTIONS
        //
        #region Interactions

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Same unlock gate as GetBlockInfo. Locked players get a message, sent only from the
            // client side as SendPlayerMessage shows, and false.
            if (!(byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            //do not allow tool resonator to interact
            if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
            {
                // Resonators, basic wands and spellcasting tools in the right hand return false.
                if ((byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM) || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                {
                    return false;
                }
            }

            // An empty hand returns true, and so does any held stack that was not turned away
            // above, including blocks whose stack has no Item.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                return true;
            }

            if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM == false)
            {
                return true;
            }

            return false;
        }

        //
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Same unlock gate and message as OnPlayerRightClick.
            if (!(byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }


            if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
            {
                if ((byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM) || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                {
                    return false;
                }
            }

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack itemstack = slot.Itemstack;
            int selectedIndex = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;

            // Compares the raw box index, not selectedIndex. With the offset at 0 both are 1 for
            // the crystal box.
            if (blockSel.SelectionBoxIndex == SlotEssenceLacrimaInput) // arcanelacrima slot box
            {
                //
                // taking the item out requires an empty hand
                //
                if (slot.Empty)
                {
                    return TryTake(byPlayer, blockSel);
                }

                // The place sound is read before the move, because a successful insert can leave
                // the hand slot empty and its stack gone.
                AssetLocation sound = slot.Itemstack?.Block?.Sounds?.Place.Location;
                if (TryPutInput(slot, blockSel, byPlayer))
                {
                    // Falls back to the generic build sound when the held item is not a block or
                    // has no place sound.
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer);
                    return true;
                }
                return false;
               
            }
            // else if this was caused by hovering over the wrong box, move this command along
            return false;
        }
        /// <summary>
        /// Inserts only into an empty target slot, so a stored crystal is never merged with or
        /// replaced. It offers the whole held stack and returns true only if at least one item
        /// moved; the target slot decides how many.
        /// </summary>
        private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int selectedIndex = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;
            // Rejects indices outside 0 to 63; for example, box 0 with an offset of 1 gives -1.
            if (!UsableSlots.Contains(selectedIndex)) return false;

            ItemSlot nowTargetSlot = inventory[selectedIndex];
            if (nowTargetSlot.Empty == true)
            {
                int moved = slot.TryPutInto(Api.World, nowTargetSlot, slot.StackSize);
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
        /// Takes the whole stack out of the selected slot. A negative index returns false before
        /// the inventory is read.
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int selectedIndex = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;
            if (selectedIndex < 0) { return false; }

            if (inventory[selectedIndex].Empty == false)
            {
                ItemStack stack = inventory[selectedIndex].TakeOutWhole();
                // The sound plays only when TryGiveItemstack reports success.
                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    AssetLocation sound = stack.Block?.Sounds?.Place.Location;
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer);
                }
                // Whatever is left in the stack after giving is dropped at the player's position,
                // moved half a block on each axis.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5));
                }

                updateMeshes();
                MarkDirty(true);
                // Returns true whenever something was removed, even if it was dropped rather than
                // held.
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Writes the three processing figures under keys named after the thaumic workbench. Any
        /// dialog that reads them must use these exact keys.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm", EssenceProcessingTimeCurrent);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingitemcost_rm", EssenceProcessingItemCost);
        }

        //
        // NODE : THINGS TO DO WHEN BROKEN/AND OTHER METHODS
        //
        #region BROKENBLANKNODE

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
        }
        /// <summary>
        /// Ignores every packet and does not call the base method.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
        }


        #endregion
        /// <summary>
        /// Picks this block's layout list by a substring of its code path, checked in the order
        /// conjuration, enchantment, invocation, alteration. It returns false when none matches or
        /// the matching list is empty. Requiring a non-empty list also keeps the result arrays
        /// below from being zero-length. Only a shift interaction checks layouts, and the outcome
        /// drives the highlights on the client.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            List<MultiblockStructure> structure = new List<MultiblockStructure>();

            if (this.Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null && msPossibleListConjuration.Count > 0)
            {
                structure = msPossibleListConjuration;
            }
            else if (this.Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null && msPossibleListEnchantment.Count > 0)
            {
                structure = msPossibleListEnchantment;
            }
            else if (this.Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null && msPossibleListInvocation.Count > 0)
            {
                structure = msPossibleListInvocation;
            }
            else if (this.Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null && msPossibleListAlteration.Count > 0)
            {
                structure = msPossibleListAlteration;
            }
            else
            {
                return false;
            }

            bool wasShiftInteract = byPlayer.WorldData.EntityControls.ShiftKey;


            //
            // block layout checker begin
            //
            int[] arrResultingErrorCount = new int[structure.Count];
            int[] arrResultingIncompleteOnly = new int[structure.Count];
            int resultIdx = 0;


            BlockPos thisblockpos = this.Pos;

            if (wasShiftInteract == true)
            {
                // find the layout that is the least damaged, so they werent just on the wrong side
                for (int idx = 0; idx < structure.Count; idx++)
                {
                    int errorCount = 0;
                    int errorCount2 = structure[idx].InCompleteBlockCount(this.Api.World, thisblockpos,
                        (have, want) =>
                        {
                            errorCount++;
                        });

                    arrResultingIncompleteOnly[idx] = errorCount2;
                    arrResultingErrorCount[idx] = errorCount;
                }

                // Strict less-than keeps the first of several equal counts: counts of 5, 2, 2
                // choose index 1.
                int leastMistakesSoFar = int.MaxValue;
                for (int idx = 0; idx < structure.Count; idx++)
                {
                    if (arrResultingIncompleteOnly[idx] < leastMistakesSoFar)
                    {
                        leastMistakesSoFar = arrResultingIncompleteOnly[idx];
                        resultIdx = idx;
                    }
                }

                // msHighlighted is replaced only when the best layout still has missing parts; a
                // complete layout leaves the previous value in place.
                if (arrResultingIncompleteOnly[resultIdx] > 0)
                {
                    msHighlighted = structure[resultIdx];
                }
            }

            // if the first iteration, just highlight everything, 
            if (wasShiftInteract == true && arrResultingIncompleteOnly[resultIdx] > 0)
            {
                // Without shift, resultIdx is still 0 and the arrays hold zeros, but the shift
                // test above stops first. Drawing is client-only, so on the server this branch
                // just returns false.
                if (Api.Side == EnumAppSide.Client)
                {
                    msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, thisblockpos);
                }

                return false;
            }
            else // you are able to shift+interact to see nothing missing, therefore, ready for the regular interaction
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    // The earlier highlight is cleared both on a plain interaction and on a shift
                    // interaction with a complete structure.
                    var highlighted = msHighlighted;
                    if (highlighted != null)
                    {
                        highlighted.ClearHighlights(Api.World, byPlayer);
                    }
                }

                //
                // block layout checker end
                //

                //
                // block interaction begin
                //
                if (!wasShiftInteract) //our normal immersive interaction
                {
                    return false;
                }

                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

                // disallow hand usage
                if (slot.Empty) { return true; }


                return false;
            }


        }
        /// <summary>
        /// Rewrites the block codes in ms.BlockNumbers that match search into their replace form.
        /// Pairs are gathered first and changed in a second loop, because changing a dictionary
        /// while it is being enumerated throws InvalidOperationException.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> newset = new Dictionary<AssetLocation, AssetLocation>();

            foreach (var pair in ms.BlockNumbers)
            {
                AssetLocation newloc = WildcardUtil.WildCardReplace(pair.Key, search, replace);
                // Entries whose replacement comes back null are left as they are.
                if (newloc != null)
                {
                    newset.Add(pair.Key, newloc);
                }
            }
            foreach (var pair in newset)
            {
                ChangeKeyInDict(ms.BlockNumbers, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Moves a value to a new key and returns false, changing nothing, when oldKey is absent.
        /// The indexer write overwrites any value already under newKey, so two old codes rewritten
        /// to the same new code keep only the later value.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (dict.Remove(oldKey, out value))
            {
                dict[newKey] = value;
                return true;
            }
            return false;
        }

        // drawing
        protected Dictionary<string, MeshData> MeshCache
        {
            // Taken from the API-wide object cache under "meshesDisplay-" plus ClassCode and
            // created empty on first use. All block entities with the same class code share this
            // one dictionary.
            get
            {
                return ObjectCacheUtil.GetOrCreate<Dictionary<string, MeshData>>(
                    Api,
                    "meshesDisplay-" + ClassCode,
                    () => new Dictionary<string, MeshData>()
                );
            }
        }
        /// <summary>
        /// Looks the texture up in the block atlas and inserts it when absent. If the insert fails,
        /// it logs a warning naming the block and the object being tessellated and returns the
        /// atlas's unknown-texture position. It uses capi, so it works only on the client.
        /// </summary>
        protected TextureAtlasPosition getOrCreateTexPos(AssetLocation texturePath)
        {
            TextureAtlasPosition texpos = capi.BlockTextureAtlas[texturePath];

            if (texpos == null)
            {
                if (!capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out _, out texpos))
                {
                    capi.World.Logger.Warning("For render in block " + Block.Code + ", item {0} defined texture {1}, no such texture found.", nowTesselatingObj.Code, texturePath);
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }

            return texpos;
        }

        /// <summary>
        /// Returns the cached mesh for the slot's key when there is one. Otherwise it asks an
        /// IContainedMeshSource, then falls back to the default block mesh for blocks, or
        /// tessellates the item with this object as the texture source. Any placement transform
        /// from the collectible's attributes is applied, and the result is stored under the slot's
        /// key.
        /// </summary>
        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            MeshData mesh = getMesh(slot);
            if (mesh != null) return mesh;

            ItemStack itemstack = slot.Itemstack;
            CollectibleObject co = itemstack.Collectible;
            IContainedMeshSource containedMeshSource = co?.GetCollectibleInterface<IContainedMeshSource>();
            if (containedMeshSource != null)
            {
                mesh = containedMeshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
            }
            if (mesh == null)
            {
                var capi = Api as ICoreClientAPI;
                if (itemstack.Class == EnumItemClass.Block)
                {
                    // Cloned so the transform below changes a copy and not the tesselator's
                    // default block mesh.
                    mesh = capi.TesselatorManager.GetDefaultBlockMesh(itemstack.Block).Clone();
                }
                else
                {
                    // nowTesselatingObj and kw are set before TesselateItem, because the indexer
                    // reads them while textures are resolved during tessellation.
                    nowTesselatingObj = itemstack.Collectible;
                    kw = null;
                    if (itemstack.Item.Shape?.Base != null)
                    {
                        kw = capi.TesselatorManager.GetCachedShape(itemstack.Item.Shape.Base);
                    }

                    capi.Tesselator.TesselateItem(itemstack.Item, out mesh, this);
                    // Every vertex gets the BlendNoCull render pass.
                    mesh.RenderPassesAndExtraBits.Fill((short)EnumChunkRenderPass.BlendNoCull);
                }
            }

            // The transform comes from the attribute named by AttributeTransformCode. Only when
            // that code is "onshelfTransform" does onDisplayTransform serve as the fallback.
            if (itemstack.Collectible.Attributes != null && itemstack.Collectible.Attributes[AttributeTransformCode].Exists)
            {
                ModelTransform transform = itemstack.Collectible.Attributes?[AttributeTransformCode].AsObject<ModelTransform>(null);
                // EnsureDefaultValues fills in the transform's unset parts before it is applied.
                transform.EnsureDefaultValues();
                mesh.ModelTransform(transform);
            }

            else if (AttributeTransformCode == "onshelfTransform" && itemstack.Collectible.Attributes?["onDisplayTransform"].Exists == true)
            {
                ModelTransform transform = itemstack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
                transform.EnsureDefaultValues();
                mesh.ModelTransform(transform);
            }

            // Stored under the same key getMesh(ItemSlot) reads, so later lookups for any stack of
            // this collectible hit this entry.
            string cachekey = getMeshCacheKey(slot);
            MeshCache[cachekey] = mesh;

            return mesh;
        }

        /// <summary>
        /// Builds one matrix for each of slots 0 to 3. The inner matrix moves the model to (0,
        /// 0.353125, 0.185), since y is 0.063125 plus 0.29, then rotates it 270 degrees about X and
        /// scales it by 1.25 around the block's horizontal centre. The outer matrix applies the
        /// block shape's X, Y and Z rotation about the block centre. Multiplying outer by inner
        /// applies the inner steps first, so the crystal turns with the block. No value in the loop
        /// depends on i, so all four entries are equal.
        /// </summary>
        protected virtual float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[4][];

            float xAngle = base.Block?.Shape?.rotateX ?? 0;
            float yAngle = base.Block?.Shape?.rotateY ?? 0;
            float zAngle = base.Block?.Shape?.rotateZ ?? 0;

            for (int i = 0; i < 4; i++)
            {
                float x = 0;
                float y = 0.063125f;
                float z = 0.185f;
                ItemSlot slot = inventory[i];

                Vec3f offset = new Vec3f(1.25f, 1.25f, 1.25f);

                float yTranslate = 0.29f;
                Matrixf mat = new Matrixf()
                    .Translate(x, y + yTranslate, z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateXDeg(270)
                    .Scale(offset.X, offset.Y, offset.Z)
                    .Translate(-0.5f, 0f, -0.5f);

                Matrixf mat2 = new Matrixf()
                    .Translate(0.5f, 0.5f, 0.5f)
                    .RotateXDeg(xAngle)
                    .RotateYDeg(yAngle)
                    .RotateZDeg(zAngle)
                    .Translate(-0.5f, -0.5f, -0.5f);

                mat2.Mul(mat.Values);

                tfMatrices[i] = mat2.Values;
            }
            return tfMatrices;
        }
        /// <summary>
        /// Only the client rebuilds: the server returns at once, and the client also waits until
        /// Api is set.
        /// </summary>
        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            bool clientSide = worldForResolving.Side == EnumAppSide.Client;
            if (!clientSide) { return; }
            if (Api != null)
            {
                updateMeshes();
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Client-only. It fills the item mesh cache for every occupied slot, then regenerates
        /// tfMatrices. With zero slots it returns before building them, so tfMatrices stays null
        /// and OnTesselation leaves the crystal out.
        /// </summary>
        public virtual void updateMeshes()
        {
            if (Api == null || Api.Side == EnumAppSide.Server) { return; }
            if (DisplayedItems == 0) { return; }

            for (int i = 0; i < DisplayedItems; i++)
            {
                updateMesh(i);
            }
            tfMatrices = genTransformationMatrices();
        }
        /// <summary>
        /// Calls getOrCreateMesh to fill the cache; the mesh it returns is not kept here. Empty
        /// slots and collectibles without a code are skipped.
        /// </summary>
        protected virtual void updateMesh(int index)
        {
            if (Api == null || Api.Side == EnumAppSide.Server) { return; }

            ItemStack itemstack = this.Inventory[index].Itemstack;
            if (itemstack != null)
            {
                CollectibleObject collectible = itemstack.Collectible;
                if (collectible?.Code != null)
                {
                    MeshData mesh = getOrCreateMesh(Inventory[index], index);
                }
            }
        }


        /// <summary>
        /// Uses the collectible's own mesh-source key when it has one, "dravolor:rot" for an
        /// empty slot, and otherwise the collectible code alone. So two stacks of the same item
        /// with different attributes share one mesh, unless the collectible supplies its own key.
        /// </summary>
        protected virtual string getMeshCacheKey(ItemSlot slot)
        {
            string emptyKey = "dravolor:rot";

            CollectibleObject collectible = slot?.Itemstack?.Collectible;
            var modelSource = collectible?.GetCollectibleInterface<IContainedMeshSource>();

            if (modelSource != null)
            {
                var key = modelSource.GetMeshCacheKey(slot);
                return key;
            }
            if (collectible == null) { return emptyKey; }

            return collectible.Code.ToString();
        }
        /// <summary>
        /// Reads the stored angle, subtracts the rotation converted to radians and writes it back
        /// into the same tree. A 90 degree turn from 0 gives about -1.5708.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {

            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);

        }
        /// <summary>
        /// Same angle update as the overload above.
        /// </summary>
        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        #endregion
        #region drawing methods

        //
        // DRAWING STUFF
        // 

        MeshData getMesh(ITesselatorAPI tesselator)
        {
            // Block meshes are kept in an API-wide cache separate from the item meshes.
            Dictionary<string, MeshData> cativesham = ObjectCacheUtil.GetOrCreate(Api, "blockEssenceNexusBlockMeshes", () => new Dictionary<string, MeshData>());

            // Returns null unless the block here is a BlockStationEssenceNexusRM, and
            // OnTesselation then adds no block mesh.
            BlockStationEssenceNexusRM structureblock = Api.World.BlockAccessor.GetBlock(this.Pos) as BlockStationEssenceNexusRM;
            if (structureblock == null) { return null; }

            //
            // grab mesh and cache it
            //
            string cachekey = GetBlockMeshCacheKey(structureblock);
            // A cache hit reuses a mesh built by any nexus with the same code, shape, rotation and
            // materials.
            if (cativesham.TryGetValue(cachekey, out MeshData meshdata)) { return meshdata; }

            // The nineteen material strings go to GenMesh in the same order they appear in the
            // cache key.
            MeshData newmeshdata = structureblock.GenMesh(
                    Api as ICoreClientAPI,
                    swappablematerial1,
                    swappablematerial2,
                    swappablematerial3,
                    swappablematerial4,
                    swappablematerial5,
                    swappablematerial6,
                    swappablematerial7,
                    swappablematerial11,
                    swappablematerial12,
                    swappablematerial13,
                    swappablematerial14,
                    swappablematerial15,
                    swappablematerial16,
                    swappablematerial17,
                    swappablematerial18,
                    swappablematerial19,
                    swappablematerial20,
                    swappablematerial21,
                    swappablematerial22,
                    null,
                    tesselator
                    );
            // A failed build is not cached, so the next tessellation tries again.
            if (newmeshdata == null) { return null; }

            cativesham[cachekey] = newmeshdata;
            return newmeshdata;
        }

        /// <summary>
        /// Joins the block code, shape base and the three shape rotations with the material
        /// strings, so each distinct material set caches its own mesh. A neutral crystal, for
        /// example, gives a key ending in neutral-material1-neutral-material2 through
        /// neutral-material22. A missing code or shape becomes unknownblock or unknownshape.
        /// </summary>
        private string GetBlockMeshCacheKey(BlockStationEssenceNexusRM block)
        {
            return (block.Code?.ToString() ?? "unknownblock")
                + "|" + (block.Shape?.Base?.ToString() ?? "unknownshape")
                + "|rx:" + (block.Shape?.rotateX ?? 0f)
                + "|ry:" + (block.Shape?.rotateY ?? 0f)
                + "|rz:" + (block.Shape?.rotateZ ?? 0f)
                + "|" + swappablematerial1
                + "-" + swappablematerial2
                + "-" + swappablematerial3
                + "-" + swappablematerial4
                + "-" + swappablematerial5
                + "-" + swappablematerial6
                + "-" + swappablematerial7
                + "-" + swappablematerial11
                + "-" + swappablematerial12
                + "-" + swappablematerial13
                + "-" + swappablematerial14
                + "-" + swappablematerial15
                + "-" + swappablematerial16
                + "-" + swappablematerial17
                + "-" + swappablematerial18
                + "-" + swappablematerial19
                + "-" + swappablematerial20
                + "-" + swappablematerial21
                + "-" + swappablematerial22;
        }

        /// <summary>
        /// Only reads the cache and returns null on a miss; it never builds a mesh.
        /// </summary>
        protected MeshData getMesh(ItemSlot slot)
        {
            string cachekey = getMeshCacheKey(slot);
            MeshCache.TryGetValue(cachekey, out MeshData meshdata);
            return meshdata;
        }
        /// <summary>
        /// Adds the crystal mesh, placed by the matrix at the crystal slot's index, and then the
        /// block mesh, each as a clone so the cached instance itself is not handed to the mesher. A
        /// missing cached crystal mesh is logged and the crystal left out. Returning true tells the
        /// game not to add the block's default mesh as well.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            MeshData blockMesh = getMesh(tessThreadTesselator);

            ItemSlot slot = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];
            // tfMatrices stays null until updateMeshes has run to the end once on the client.
            if (slot.Empty == false && tfMatrices != null)
            {
                MeshData partmesh = getMesh(slot);
                if (partmesh != null)
                {
                    mesher.AddMeshData(partmesh.Clone(), tfMatrices[SlotEssenceLacrimaInput - SelectionBoxIndexOffset], 1);
                }
                else
                {
                    Api.Logger.Warning("EssenceNexus: getMesh() returned null for item {0}", slot.Itemstack?.Collectible?.Code);
                }
            }

            if (blockMesh != null)
            {
                mesher.AddMeshData(blockMesh.Clone(), 1);
            }

            return true;
        }

        #endregion

        //
        // TICKS
        //
        #region Ticks
        private void OnGameTick500(float dt)
        {

            // Runs every 100 ms on both sides. It first copies the crystal's state into
            // CurrentLinkedEssenceProvider and StoredEssenceCurrent, giving "none" and zero when
            // the slot is empty. It then sets the material strings from HasEssenceLacrima.
            ItemSlot essencelacrima = inventory[SlotEssenceLacrimaInput];
            if (essencelacrima.Empty == true)
            {
                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                StoredEssenceCurrent = 0;
            }
            else
            {
                ItemStack itemstack = essencelacrima.Itemstack;
                CollectibleObject collobject = itemstack.Collectible;
                AssetLocation assloc = collobject.Code;
                string path = assloc.Path;

                if (collobject != null && assloc != null && path != null)
                {
                    // Same first-match order as OnSlotModified: neutral, light, dark.
                    if (path.Contains(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();

                    }
                    else if (path.Contains(ELinkedEssenceProvider.light.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                    }
                    else if (path.Contains(ELinkedEssenceProvider.dark.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                    }
                }

                // StoredEssenceCurrent follows the crystal's stack attribute, so a change made to
                // the stack elsewhere shows here within one tick.
                if (this.StoredEssenceCurrent != GetStoredEssenceOnItemLacrima(itemstack))
                {
                    this.StoredEssenceCurrent = GetStoredEssenceOnItemLacrima(itemstack);
                }
            }

            // The look follows HasEssenceLacrima, which checks the item class and the exact second
            // code part: 1 is neutral, 2 light, 3 dark, and 0 covers everything else, including an
            // empty slot.
            if (HasEssenceLacrima() == 1)
            {
                // Only material1 is compared, since all nineteen strings are written together as
                // one set.
                if (swappablematerial1.Equals("neutral-material1") == false)
                {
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
                // MarkDirty(true) runs on every tick in the branch that matches, whether or not
                // the strings changed, so the block is resent and redrawn at that rate.
                MarkDirty(true);
            }

            if (HasEssenceLacrima() == 2)
            {
                if (swappablematerial1.Equals("light-material1") == false)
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
                if (swappablematerial1.Equals("dark-material1") == false)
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
            // An empty slot or an unrecognised crystal restores the unprefixed defaults.
            if (HasEssenceLacrima() == 0)
            {
                if (swappablematerial1.Equals("material1") == false)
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
        /// Keeps the infusion state in step with the link. With no connected consumers it resets
        /// and stops. With no crystal ("none") it leaves everything as is. When the provider type
        /// changed since the last tick, it resets once and records the new type.
        /// </summary>
        private void OnGameTickEssenceProcessing(float dt)
        {


            //
            // NODE: COMMON ERRORS, NODE THERE WASNT CHECK IF INITIAL WAS EMPTY, MUST CLEAR THE STATS
            //

            if (ConnectedEssenceConsumerPositions == null || ConnectedEssenceConsumerPositions.Count == 0)
            {
                ResetEssenceAndItemInfo();
                return;
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
            {
                return;
            }

            // A light crystal swapped for a dark one, for example, resets recipe progress on the
            // first tick after the slot change.
            if (this.PreviousLinkedEssenceProvider != this.CurrentLinkedEssenceProvider)
            {
                ResetEssenceAndItemInfo();
                this.PreviousLinkedEssenceProvider = this.CurrentLinkedEssenceProvider;
            }

        }
        /// <summary>
        /// Clears the highlight as soon as the local player releases shift, so highlights from a
        /// shift interaction show only while shift is held.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (Api.World.Side.IsClient())
            {
                IPlayer byPlayer = capi.World.Player;
                bool wasShiftInteract = byPlayer.WorldData.EntityControls.ShiftKey;

                var highlighted = msHighlighted;
                if (wasShiftInteract == false && highlighted != null)
                {
                    highlighted.ClearHighlights(Api.World, byPlayer);
                }
            }
        }

        private void OnGameTick1000ms(float dt)
        {
            //
            // NODE DRAWING STUFF IN THE EVENT BUS ABOVE
            // 

        }
        /// <summary>
        /// Starts the "spin" animation at speed 0.05 when a recognised crystal is present and it is
        /// not already running. It stops the animation when the slot holds no recognised crystal.
        /// Both ease speeds are set very high.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            if (Api.World.Side.IsClient())
            {
                if (this.Block != null && HasEssenceLacrima() != 0 && Api?.World != null)
                {
                    var behavior = this.GetBehavior<BEBehaviorAnimatable>();
                    BlockEntityAnimationUtil animUtil = behavior.animUtil;

                    if (animUtil == null) { return; }

                    if (!(animUtil.activeAnimationsByAnimCode.ContainsKey("spin")))
                    {
                        RMReferences.Logger("-------------------------- start: clientside anim");
                        animUtil.StartAnimation(new AnimationMetaData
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

                   
                    return;
                }
                
                if (this.Block != null && HasEssenceLacrima() == 0)
                {
                    var behavior = this.GetBehavior<BEBehaviorAnimatable>();
                    BlockEntityAnimationUtil animUtil = behavior.animUtil;

                    if (animUtil == null) { return; }

                    if ((animUtil.activeAnimationsByAnimCode.ContainsKey("spin")))
                    {
                        RMReferences.Logger("-------------------------- stop: clientside anim");
                        animUtil.StopAnimation("spin");
                    }
                }
                
            
            }
        }
        #endregion
        


        //
        // CUSTOM METHODS AND FUNCTIONS
        //
        #region Core

        private void ResetEssenceAndItemInfo()
        {
            // Does nothing unless a recipe time is set. Otherwise it clears the infusion and
            // processing figures, sets the output amount to 1 rather than 0, and sends the change
            // to clients.
            if (EssenceInfusionTotalTimeToCompleteRecipe > 0)
            {
                this.EssenceInfusionTotalTimeToCompleteRecipe = 0;
                this.EssenceInfusionRequiredEssenceAmount = 0;
                this.EssenceInfusionOutputItemId = null;
                this.EssenceInfusionOutputAmount = 1;

                this.EssenceProcessingTimeCurrent = 0;
                this.EssenceProcessingTimeMax = 0;
                this.EssenceProcessingItemCost = 0;

                MarkDirty(true);
            }


        }


        /// <summary>
        /// Sends only when the entity is on the client side; on the server nothing is sent.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        // 
        // Essence Tooltip Functionality
        //
        public int HasEssenceLacrima()
        {
            // Reads the crystal slot through the selection offset.
            if (inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty == false)
            {
                ItemSlot itemslot3 = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];
                if (itemslot3.Itemstack.Item is ItemEssenceLacrimaRM)
                {
                    // FirstCodePart(1) is the second dash-separated part of the code path, for
                    // example light for essencelacrima-light.
                    var type = itemslot3.Itemstack.Collectible.FirstCodePart(1);

                    if (type.Equals(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        return 1;
                    }
                    else if (type.Equals(ELinkedEssenceProvider.light.ToString()))
                    {
                        return 2;
                    }
                    else if (type.Equals(ELinkedEssenceProvider.dark.ToString()))
                    {
                        return 3;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Reads the crystal's stored-essence attribute. The result is 0 when the attribute is
        /// absent or the slot is empty.
        /// </summary>
        public int GetStoredCurrentEssence()
        {
            int storedessence = 0;

            if (inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Empty == false)
            {

                ItemStack itemstack = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset].Itemstack;

                storedessence = itemstack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
            }

            return storedessence;
        }
        /// <summary>
        /// The maximum comes from config and is the same for every crystal type; it is 0 only when
        /// the slot is empty.
        /// </summary>
        public int GetStoredMaxEssence()
        {
            int maxessence = 0;


            ItemSlot itemslot = inventory[SlotEssenceLacrimaInput - SelectionBoxIndexOffset];
            if (itemslot.Empty == false)
            {

                maxessence = DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE;
            }

            return maxessence;
        }

        /// <summary>
        /// Subtracts amountIn from the crystal's attribute: 100 stored with amountIn 30 leaves 70,
        /// and a negative amount adds. The result is written without bounds, and
        /// StoredEssenceCurrent catches up on the next 100 ms tick.
        /// </summary>
        public void UpdateStoredEssenceOnItemLacrima(int amountIn)
        {
            ItemSlot itemslot = inventory[SlotEssenceLacrimaInput];

            if (itemslot.Empty == false)
            {
                ItemStack itemstack = itemslot.Itemstack;
                CollectibleObject collobject = itemstack.Collectible;
                AssetLocation assloc = collobject.Code;
                string path = assloc.Path;

                int currentessence = itemstack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                itemstack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentessence - amountIn);
            }
        }
        /// <summary>
        /// Expects a non-null stack; the callers here pass the crystal stack only after checking
        /// that the slot is not empty.
        /// </summary>
        public int GetStoredEssenceOnItemLacrima(ItemStack itemstackIn)
        {
            int info = itemstackIn.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
            return info;
        }

        /// <summary>
        /// Only arclight furnaces among the consumers are reset. Other consumer types get only the
        /// particles and MarkDirty from OnSlotModified.
        /// </summary>
        private void ResetConnectedConsumer(BEMSEssenceConsumerRM consumerIn)
        {
            if (consumerIn == null) { return; }


            BlockEntityStationArclightFurnaceRM blockarclightfurnace = consumerIn as BlockEntityStationArclightFurnaceRM;
            if (blockarclightfurnace != null)
            {
                blockarclightfurnace.ResetEssenceAndItemInfo();
            }


        }

        /// <summary>
        /// Server-only and all-or-nothing. With 50 stored, a request of 20 leaves 30 and returns
        /// true, while a request of 60 returns false and changes nothing. Zero or negative
        /// requests, calls on the client and an empty slot also return false.
        /// </summary>
        public override bool TryConsumeStoredEssence(int essenceAmountIn)
        {
            if (Api == null || Api.Side == EnumAppSide.Client || essenceAmountIn <= 0)
            {
                return false;
            }

            ItemSlot essenceSlot = inventory[SlotEssenceLacrimaInput];
            if (essenceSlot.Empty || essenceSlot.Itemstack == null)
            {
                return false;
            }

            int currentAmount = GetStoredEssenceOnItemLacrima(essenceSlot.Itemstack);
            if (currentAmount < essenceAmountIn)
            {
                return false;
            }

            int newAmount = currentAmount - essenceAmountIn;
            essenceSlot.Itemstack.Attributes.SetInt(
                "itemstack-attribute-essencelacrima-stored_rm", newAmount);
            // Updated at once, so the cached total matches the stack without waiting for the tick.
            StoredEssenceCurrent = newAmount;

            // Marks both the slot and the block entity dirty, so the new amount is saved and sent
            // to clients.
            essenceSlot.MarkDirty();
            MarkDirty(true);
            return true;
        }
        #endregion
	}
}
