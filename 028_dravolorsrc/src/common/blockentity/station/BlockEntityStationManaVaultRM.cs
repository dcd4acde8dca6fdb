/*
 * Keeps one mana crystal in slot 1 of a 64-slot inventory and draws it floating above the block.
 * Players who have magic unlocked can pull mana from it with a plain right-click on selection box
 * 0, or store mana in it with a sneak right-click; these transfers go out as packets through
 * RMHelpers. A 100 ms tick reads the crystal's tier and swaps nineteen material strings between
 * tier variants. Those strings are saved in the tree attributes and joined into the cache key for
 * the block mesh that BlockStationManaVaultRM.GenMesh builds. Sneak interactions through Interact
 * pick the multiblock structure with the fewest missing blocks and highlight its gaps, and a
 * client tick clears the highlight once shift is released.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System.Text;
using Vintagestory.API;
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
    //Note: 
    //this class is called "Station Thaumic Workbench for compatibility reasons 
    //- i named it incorrectly early on
    public class BlockEntityStationManaVaultRM : BEMSEssenceConsumerRM, IRotatable
    {
        public static string NAME { get; } = "BlockEntityStationManaVaultRM";
        /// <summary>
        /// Prefix for the inventory ID. Initialize appends the block position, so a vault at
        /// 10/64/-5 gets "manavaultinventoryid-10/64/-5" and each vault has its own inventory ID.
        /// </summary>
        protected string ManaVaultInventoryIDTextOnly { get; } = "manavaultinventoryid";
        /// <summary>
        /// Holds the collectible being tessellated. getOrCreateMesh sets it before TesselateItem so
        /// that the texture indexer below can read that collectible's texture map.
        /// getOrCreateTexPos also uses it in its warning message.
        /// </summary>
        protected CollectibleObject nowTesselatingObj;

        /// <summary>
        /// One matrix for each of the first four slots, built by genTransformationMatrices at the
        /// end of updateMeshes. It stays null until the client first runs updateMeshes, and
        /// OnTesselation does not draw the crystal while it is null.
        /// </summary>
        protected float[][] tfMatrices;
        /// <summary>
        /// Evaluates to null when the block has no animatable behavior, so callers must null-check
        /// it before use.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        /// <summary>
        /// Subtracted from a selection box index to get an inventory slot index. Initialize sets it
        /// to 0, so box 1 maps straight to slot 1.
        /// </summary>
        public int SelectionBoxIndexOffset { get; set; }

        /// <summary>
        /// Rotation in radians. The OnTransformed overloads lower it when the block is rotated by
        /// world editing.
        /// </summary>
        public float MeshAngleRad { get; set; }
        /// <summary>
        /// Forms part of the shared item mesh cache name, so every vault on a client uses one cache
        /// dictionary.
        /// </summary>
        public virtual string ClassCode { get => InventoryClassName; }
        /// <summary>
        /// Equals the inventory size (64), so updateMeshes and the event bus handler walk every
        /// slot.
        /// </summary>
        public virtual int DisplayedItems { get => Inventory.Count; }

        /// <summary>
        /// Nineteen texture material names: 1 to 7 and 11 to 22. Each one defaults to its own key
        /// name. OnGameTick500 replaces them with "tier1-", "tier2-" or "tier3-" variants. They are
        /// saved under the same keys in ToTreeAttributes, and joined with "-" they form the block
        /// mesh cache key.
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

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;
        public float rotateDegrees = 0f;

        /// <summary>
        /// SlotInput and SlotManaTransfer are both 0. Selection box 0 acts as the transfer surface
        /// in OnInteract, and GetBlockInfo reads slot 0 as the input. Slot 1 is the only slot that
        /// CreateSlot gives the vault input slot type. Slot 2, like every other slot, becomes an
        /// output slot.
        /// </summary>
        public int SlotInput = 0;
        public int SlotManaTransfer = 0;
        public int SlotManaLacrimaInput = 1;
        public int SlotManaPotionInput = 2;

        #region 3.1.0 Multiblock Structures

        /// <summary>
        /// Texture source passed to TesselateItem. It looks a code up in the current collectible's
        /// textures, then under "all", then in the shape's own texture map, and finally treats the
        /// code itself as an asset path. nowTesselatingObj must be set before this runs.
        /// </summary>
        public override TextureAtlasPosition this[string textureCode]
        {
            get
            {
                IDictionary<string, CompositeTexture> textures = ((nowTesselatingObj as Item)?.Textures ?? (nowTesselatingObj as Block).Textures);
                AssetLocation loc = null;

                // For example, an item with only an "all" texture fails this lookup for any face
                // code and resolves in the next step.
                if (textures.TryGetValue(textureCode, out var ctex))
                {
                    loc = ctex.Baked.BakedName;
                }
                if (loc == null && textures.TryGetValue("all", out ctex))
                {
                    loc = ctex.Baked.BakedName;
                }
                if (loc == null)
                {
                    nowTesselatingShape?.Textures.TryGetValue(textureCode, out loc);
                }
                if (loc == null)
                {
                    // Last resort: getOrCreateTexPos either inserts this path into the atlas or
                    // logs a warning and returns the unknown texture.
                    loc = new AssetLocation(textureCode);
                }

                return getOrCreateTexPos(loc);
            }
        }

        #endregion

        #region 3.1.0 Shows Inventory

        public override InventoryBase Inventory => inventory;

        public override string InventoryClassName => "StationThaumicWorkbenchContents";
        public virtual string DialogTitle => Lang.Get("Output");
        /// <summary>
        /// Builds a fresh array holding 0 to 63 on every access. TryPutInput tests membership in
        /// it, so any index in range passes and negative indices or indices of 64 and above are
        /// rejected.
        /// </summary>
        public int[] UsableSlots
        {
            get
            {
                int[] slotIds = new int[64];
                for (int i = 0; i < 64; i++)
                {
                    slotIds[i] = i;
                }
                return slotIds;
            }
        }
        /// <summary>
        /// Yields slots 11 to 18: i = 0 gives 11 and i = 7 gives 18.
        /// </summary>
        public int[] UsableOutputSlots
        {
            get
            {
                int[] slotIds = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    slotIds[i] = 11 + i;
                }
                return slotIds;
            }
        }

        #endregion

        /// <summary>
        /// GetBlockInfo compares this against the connected provider's stored essence. When it is 0
        /// while slot 0 holds an item, the tooltip shows the invalid-item line.
        /// </summary>
        public int EssenceInfusionRequiredEssenceAmount { get; set; }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        public BlockEntityStationManaVaultRM() 
        {
            // MaxSlots must be set before the InventoryGeneric is built, because it sets the slot
            // count.
            this.MaxSlots = 64;

            // CreateSlot decides each slot's type as the inventory builds its slots. The inventory
            // ID and position are only given later, in Initialize.
            this.inventory = new InventoryGeneric(this.MaxSlots, null, null, new NewSlotDelegate(this.CreateSlot));
            // The handlers are hooked here so that slot changes and closing the dialog rebuild
            // meshes and mark the chunk modified, whichever side triggers them.
            this.inventory.SlotModified += new Action<int>(this.OnSlotModified);
            this.inventory.OnInventoryClosed += new OnInventoryClosedDelegate(this.OnInventoryClosed);
            this.inventory.OnInventoryOpened += this.OnInvOpened;
        }

        #region 3.1.0
        public override void Initialize(ICoreAPI api)
        {
            // The base runs first so that Api and Block are available to the steps below.
            base.Initialize(api);

            capi = api as ICoreClientAPI;

            SelectionBoxIndexOffset = 0;

            // Position and ID are assigned here because the constructor runs before the block
            // entity knows where it is.
            inventory.Pos = this.Pos;
            inventory.LateInitialize(ManaVaultInventoryIDTextOnly + "-"+Pos.X+"/"+Pos.Y+"/"+Pos.Z, api);

            //Multiblock Structures:
            if (Block.Attributes != null)
            {
                // Each entry is deserialized into a MultiblockStructure and prepared with
                // InitForUse(0) before it is stored. Interact later picks one of these four lists
                // by matching the block code.
                if (Block.Attributes["multiblockStructuresAlteration"].Exists)
                {
                    foreach (JsonObject structureJson in Block.Attributes["multiblockStructuresAlteration"].AsArray())
                    {
                        MultiblockStructure ireq = structureJson.AsObject<MultiblockStructure>(null);
                        ireq.InitForUse(0.0f);
                        msPossibleListAlteration.Add(ireq);
                    }
                }

                if (Block.Attributes["multiblockStructuresInvocation"].Exists)
                {
                    foreach (JsonObject structureJson in Block.Attributes["multiblockStructuresInvocation"].AsArray())
                    {
                        MultiblockStructure ireq = structureJson.AsObject<MultiblockStructure>(null);
                        ireq.InitForUse(0.0f);
                        msPossibleListInvocation.Add(ireq);
                    }
                }

                if (Block.Attributes["multiblockStructuresEnchantment"].Exists)
                {
                    foreach (JsonObject structureJson in Block.Attributes["multiblockStructuresEnchantment"].AsArray())
                    {
                        MultiblockStructure ireq = structureJson.AsObject<MultiblockStructure>(null);
                        ireq.InitForUse(0.0f);
                        msPossibleListEnchantment.Add(ireq);
                    }
                }

                if (Block.Attributes["multiblockStructuresConjuration"].Exists)
                {
                    foreach (JsonObject structureJson in Block.Attributes["multiblockStructuresConjuration"].AsArray())
                    {
                        MultiblockStructure ireq = structureJson.AsObject<MultiblockStructure>(null);
                        ireq.InitForUse(0.0f);
                        msPossibleListConjuration.Add(ireq);
                    }
                }

            }

            // Despite its name, OnGameTick500 runs every 100 ms on both sides, so the tier
            // material swap happens on server and client alike.
            this.RegisterGameTickListener(this.OnGameTick500, 100, 0);

            if (Api.World.Side.IsClient())
            {
                // Runs only on the client every 500 ms, to drop highlights once the player
                // releases shift.
                this.RegisterGameTickListener(this.OnGameTickHighlights, 500, 0);
            }

            // capi is non-null only on the client. The displayed item meshes are built here, and
            // transform editor events are caught so that cached meshes can be rebuilt.
            if (capi != null)
            {
                updateMeshes();
                api.Event.RegisterEventBusListener(OnEventBusEvent);
            }
        }

        #endregion

        #region 3.1.0

        /// <summary>
        /// Only used for textural changes (otherwise lag spikes if done using sneak+r-click)
        /// </summary>
        /// <param name="eventname"></param>
        /// <param name="handling"></param>
        /// <param name="data"></param>
        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {

            if (eventname == "genjsontransform" || eventname == "oncloseedittransforms" || eventname == "onapplytransforms")
            {
                // Returns early on the server or when nothing is stored, since there are no meshes
                // to refresh.
                if (capi == null || Inventory.Empty) return;

                EntityPos plrpos = capi.World.Player.Entity.Pos;
                // Vaults more than 20 blocks from the local player skip the rebuild. This keeps
                // one editor event from regenerating meshes in every loaded vault.
                if (Pos.DistanceTo(plrpos.X, plrpos.Y, plrpos.Z) > 20) return;

                // Evicting the entries forces getOrCreateMesh to regenerate them with the newly
                // edited transform. The cache is shared, so the eviction affects every vault
                // showing the same collectible.
                for (int i = 0; i < DisplayedItems; i++)
                {
                    if (!Inventory[i].Empty)
                    {
                        string key = getMeshCacheKey(Inventory[i]);
                        MeshCache.Remove(key);
                    }
                }

                updateMeshes();

                // Marks the block dirty so the new meshes are re-tessellated.
                MarkDirty(true);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Reads the player's watched "ismagicunlocked" flag. A missing attribute and an
            // explicit false both count as locked and get only the refusal line.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == false)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension")); // stop players from trying to craft anything here
                return;
            }

            dsc.AppendLine("================================");
            if (this.Block != null)
            {
                // Slot 1 (SlotManaLacrimaInput minus an offset of 0) holds the crystal.
                if (inventory[SlotManaLacrimaInput - SelectionBoxIndexOffset].Empty)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manavault-nomanalacrima"));
                }
                else
                {
                    // For example, a tier 2 crystal storing 300 mana shows 300 against the
                    // configured tier 2 maximum.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manavault-manalacrimastoredamount", GetStoredCurrentMana(), GetStoredMaxMana()));
                }
            }
            dsc.AppendLine("================================");
            // The block stores no required essence amount for the item in slot 0, so it cannot be
            // processed.
            if (!inventory[SlotInput].Empty && this.EssenceInfusionRequiredEssenceAmount == 0)
            {
                dsc.AppendLine("<font color=\"#ff8484\">Invalid item.</font>");
            }

            if (!inventory[SlotInput].Empty && this.ConnectedEssenceProviderPos != null)
            {
                // Stays 0 if the provider position holds none of the three essence provider types,
                // so any positive requirement then reports a shortage.
                int tempStoredEssence = 0;

                // Checks the three provider types one after another; if more than one matched, the
                // last would set the value.
                if (Api.World.BlockAccessor.GetBlockEntity(this.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM is BlockEntityStationObeliskRM essenceProviderObelisk)
                {
                    tempStoredEssence = essenceProviderObelisk.StoredEssenceCurrent;
                }

                if (Api.World.BlockAccessor.GetBlockEntity(this.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM is BlockEntityStationCelestialPrismRM essenceProviderCelestialPrism)
                {
                    tempStoredEssence = essenceProviderCelestialPrism.StoredEssenceCurrent;
                }

                if (Api.World.BlockAccessor.GetBlockEntity(this.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM is BlockEntityStationDevouringVoidRM essenceProviderDevouringVoid)
                {
                    tempStoredEssence = essenceProviderDevouringVoid.StoredEssenceCurrent;
                }

                if (this.EssenceInfusionRequiredEssenceAmount > tempStoredEssence)
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#ff8484\">Not enough essence to process!</font>"));
                }
            }
        }

        #endregion

        #region Inventory
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            // The base restores shared state first. The inventory is then read from the
            // "inventory" subtree that ToTreeAttributes writes.
            base.FromTreeAttributes(tree, worldForResolving);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

            // Api is null when attributes load before Initialize. In that case block and item
            // resolution after loading is left until later.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }

            // A missing key falls back to the base material name, which is the same value as the
            // empty-vault look.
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

            // On the client, a received update redraws immediately so that a tier change appears.
            if (Api != null && Api.Side == EnumAppSide.Client)
            {
                this.MarkDirty(true);
                updateMeshes();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            // The subtree and the material keys must match what FromTreeAttributes reads, or saved
            // state is lost on reload.
            base.ToTreeAttributes(tree);

            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);

            tree["inventory"] = invtree;

            tree.SetString("material1",  swappablematerial1);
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
        }

        #endregion

        #region Dialog 3.1.0
        private void OnInvOpened(IPlayer player)
        {
        }

        private void OnInventoryClosed(IPlayer player)
        {
            // Highlights are managed on the server, so they are only cleared there.
            if (Api.Side == EnumAppSide.Server)
            {
                msHighlighted?.ClearHighlights(Api.World, player);
            }

            // Disposes and forgets any open dialog, then rebuilds meshes and marks the chunk
            // modified so the change is saved.
            invDialog?.Dispose();
            invDialog = null;

            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        private void OnSlotModified(int slot)
        {
            // Reloads the block from the world before rebuilding, so meshing uses the block
            // currently at this position.
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            updateMeshes();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Only slot 1 gets ItemSlotManaVaultInput, so only slot 1 follows that slot's rules for
        /// what it accepts. Every other slot is an ItemSlotOutput.
        /// </summary>
        private ItemSlot CreateSlot(int id, InventoryGeneric self)
        {
            if (id == SlotManaLacrimaInput)
            {
                return new ItemSlotManaVaultInput(self);
            }

            return new ItemSlotOutput(self);
        }
        #endregion

        /// <summary>
        /// Decides whether a right-click counts as handled. Players without magic get a message and
        /// false. Resonators, basic wands and spellcasting tools get false so their own handlers
        /// run. An empty hand and any other held item return true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {

            //stop players from crafting spell scrolls without magic unlocked
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // Item is null for held blocks, so only items reach the tool type check.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is not null)
            {
                //align with server side
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                {
                    return false;
                }
            }

            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                return true;
            }

            //handled by Item.cs OnHeldInteractStart
            if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Main interaction handler. Selection box 0 transfers mana: a plain click draws mana into
        /// the player and a sneak click stores mana into the crystal. Selection box 1 inserts or
        /// removes the crystal. Each transfer moves one unit by packets and returns false even on
        /// success.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            //stop players from using mana vault's basic functions with staffs and resonators
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is not null)
            {
                //align with client side
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM )
                {
                    return false;
                }
            }

            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            ItemStack stack = hotbarSlot.Itemstack;

            int index = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;

            //Mana Vault: Storage Transfer
            if (blockSel.SelectionBoxIndex == SlotManaTransfer)
            {
                //player absorbing mana from the mana lacrima in the vault
                if (!byPlayer.Entity.Controls.Sneak)
                {
                    //do nothing if player is at maximum mana
                    if (byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) >= byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
                    {
                        return false;
                    }

                    //do nothing if no mana lacrima in vault
                    if (inventory[SlotManaLacrimaInput].Empty)
                    {
                        return false;
                    }
                    else
                    {
                        ItemStack manaLacrima = inventory[SlotManaLacrimaInput].Itemstack;
                        String s = manaLacrima.Collectible.Code.Path;

                        //do nothing if the mana lacrima has no mana to give
                        if (manaLacrima.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0) <= 0)
                        {
                            return false;
                        }
                        else
                        {
                            //using fewer particles when mode toggled
                            int loops = 20;
                            if (DravoLor.config.REDUCEDPARTICLES_MODE)
                            {
                                loops = 2;
                            }

                            //spawn particles
                            for (int i = 0; i < loops; i++)
                            {
                                ParticleSystem.SpawnParticleManaVaultRetrieval(byPlayer.Entity.World, this.Pos, true, "onrequiresessenceneutral");
                                ParticleSystem.SpawnParticleManaVaultRetrieval(byPlayer.Entity.World, this.Pos, true, "onrequiresessenceneutral");
                                ParticleSystem.SpawnParticlePlayerMeditationBasic(byPlayer.Entity.World, byPlayer.Entity, true);
                            }

                            //initiate transfer && screen squeeze for visual effect
                            RMHelpers.SendPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(byPlayer.Entity.World, this.Pos.X, this.Pos.Y, this.Pos.Z, -1);
                            RMHelpers.SendPacketPlayerManaReplenished(byPlayer.Entity.World, 1);

                            //apply fatigue if none
                            long fatigueValue = StatusEffects.GetEffectRemainingMilliseconds(byPlayer.Entity, ESpellNames.fatigue.ToString());
                            if (fatigueValue <= 9500L)
                            {
                                RMHelpers.SendPacketPlayerApplyDebuffFromManaVault(byPlayer.Entity.World, byPlayer.Entity);
                            }

                            return false; //so that the player hitbox is not destroyed
                        }
                    }

                }
                //player giving mana into the mana lacrima in the vault
                else
                {
                    //do nothing if player has no mana
                    if (byPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) <= 0)
                    {
                        return false;
                    }

                    //do nothing if no mana lacrima in vault
                    if (inventory[SlotManaLacrimaInput].Empty)
                    {
                        return false;
                    }
                    else
                    {
                        int maxMana = 0;
                        ItemStack manaLacrima = inventory[SlotManaLacrimaInput].Itemstack;
                        String s = manaLacrima.Collectible.Code.Path;

                        // Matches plain substrings with three independent checks, so a later match
                        // overrides an earlier one. If no tier string matches, maxMana stays 0,
                        // the crystal always counts as full and storing does nothing.
                        if (s.Contains("tier1"))
                        {
                            maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER1_MAXMANA;
                        }
                        if (s.Contains("tier2"))
                        {
                            maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER2_MAXMANA;
                        }
                        if (s.Contains("tier3"))
                        {
                            maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER3_MAXMANA;
                        }

                        //do nothing if the mana lacrima is already at its max mana amount
                        if (manaLacrima.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0) >= maxMana)
                        {
                            return false;
                        }
                        else
                        {
                            //using fewer particles when mode toggled
                            int loops = 100;
                            if (DravoLor.config.REDUCEDPARTICLES_MODE)
                            {
                                loops = 10;
                            }

                            //spawn particles
                            for (int i = 0; i < loops; i++)
                            {
                                ParticleSystem.SpawnParticleManaVaultStorage(byPlayer.Entity.World, this.Pos, true, "onrequiresessenceneutral");
                            }

                            //initiate transfer && screen squeeze for visual effect
                            RMHelpers.SendPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(byPlayer.Entity.World, this.Pos.X, this.Pos.Y, this.Pos.Z, 1);
                            RMHelpers.SendPacketPlayerManaConsumed(byPlayer.Entity.World, 1);

                            //apply fatigue if none  
                            long fatigueValue = StatusEffects.GetEffectRemainingMilliseconds(byPlayer.Entity, ESpellNames.fatigue.ToString());
                            if (fatigueValue <= 9500L)
                            {
                                RMHelpers.SendPacketPlayerApplyDebuffFromManaVault(byPlayer.Entity.World, byPlayer.Entity);
                            }

                            return false; //so that the player hitbox is not destroyed
                        }
                    }

                }
            }

            //Mana Vault: Inserting or Removing Mana Lacrima
            if (blockSel.SelectionBoxIndex == SlotManaLacrimaInput)
            {
                if (hotbarSlot.Empty)
                {
                    return TryTake(byPlayer, blockSel);
                }

                // The sound is read before the move, because a successful put can empty the hotbar
                // slot.
                AssetLocation sound = hotbarSlot.Itemstack?.Block?.Sounds?.Place?.Location;
                if (TryPutInput(hotbarSlot, blockSel, byPlayer))
                {
                    // Falls back to the generic build sound when the held stack has no block place
                    // sound.
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer, true);
                    return true;
                }
            }

            // Reached for other selection boxes and for failed puts.
            return false;
        }

        private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            // Selection box 1 maps to slot 1 while the offset is 0.
            int index = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;

            // Ignore if its not an input slot
            if (!UsableSlots.Contains(index)) return false;

            ItemSlot inputSlot = inventory[index];

            // Puts only into an empty slot. The whole held stack is offered, and the target slot's
            // own rules limit what moves.
            if (inputSlot.Empty)
            {
                int moved = slot.TryPutInto(Api.World, inputSlot, slot.StackSize);

                // Nothing changes when the slot accepts nothing; otherwise the display is rebuilt
                // and synced.
                if (moved > 0)
                {
                    updateMeshes();
                    MarkDirty(true);
                    return true;
                }
            }

            return false;
        }

        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            // A negative index means the box lies below the offset and maps to no slot.
            int index = blockSel.SelectionBoxIndex - SelectionBoxIndexOffset;
            // ignore result slot
            if (index < 0) return false;

            if (!inventory[index].Empty)
            {
                // Removes the entire stack from the slot before trying to hand it over.
                ItemStack stack = inventory[index].TakeOutWhole();

                // The sound plays only when the give succeeds.
                if (byPlayer.InventoryManager.TryGiveItemstack(stack, false))
                {
                    AssetLocation sound = stack.Block?.Sounds?.Place?.Location;
                    Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("game:sounds/player/build"), byPlayer.Entity, byPlayer, true);

                }
                // Whatever the player could not take stays in the stack and is dropped half a
                // block away from the player's position.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5));
                }

                updateMeshes();
                MarkDirty(true);
                return true;
            }
            return false;
        }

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

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {

        }

        #region Multiblock Structures

        /// <summary>
        /// Handles sneak interactions for multiblock structures. It picks one candidate list by
        /// substring of the block code, checking conjuration, enchantment, invocation and
        /// alteration in that order; the first with a non-empty list wins. It returns false when
        /// none apply. With shift held, the candidate with the fewest missing blocks is chosen, and
        /// if it is incomplete its gaps are highlighted.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            //build array list of multiblock structures pertinent to the block
            List<MultiblockStructure> msIdPossibleList = new List<MultiblockStructure>();

            if (Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null && msPossibleListConjuration.Count > 0)
            {
                msIdPossibleList = msPossibleListConjuration;
            }
            else if (Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null && msPossibleListEnchantment.Count > 0)
            {
                msIdPossibleList = msPossibleListEnchantment;
            }
            else if (Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null && msPossibleListInvocation.Count > 0)
            {
                msIdPossibleList = msPossibleListInvocation;
            }
            else if (Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null && msPossibleListAlteration.Count > 0)
            {
                msIdPossibleList = msPossibleListAlteration;
            }

            else { return false; }

            // One entry per candidate. Both arrays start at 0, which matters for the non-shift
            // path below.
            int[] foundMatchingBlocks = new int[msIdPossibleList.Count];
            int[] inCompleteBlocks = new int[msIdPossibleList.Count];
            int indexMatched = 0;

            #region shift + r-click logic
            //identify the multiblock structures that have the fewest mismatches with the player
            if (byPlayer.WorldData.EntityControls.ShiftKey)
            {
                #region query each possible ms; store matching blocks and mismatch count in foundMatchingBlocks[x] and inCompleteBlocks[x]
                for (int x = 0; x < msIdPossibleList.Count; x++)
                {
                    foundMatchingBlocks[x] = 0;

                    // The callback runs during InCompleteBlockCount, so x still points at the
                    // current candidate when it adds to that candidate's count of matching blocks.
                    int tempIncompleteBlocks = msIdPossibleList[x].InCompleteBlockCount(Api.World, this.Pos, (haveBlock, wantLoc) => foundMatchingBlocks[x]++);
                    inCompleteBlocks[x] = tempIncompleteBlocks;
                }
                #endregion

                #region iterate through ms array and find smallest mismatch count
                // Strict less-than keeps the earliest candidate on ties. For missing counts [3, 1,
                // 1] the result is index 1.
                int fewestMissing = int.MaxValue;
                for (int x = 0; x < msIdPossibleList.Count; x++)
                {
                    if (inCompleteBlocks[x] < fewestMissing)
                    {
                        fewestMissing = inCompleteBlocks[x];
                        indexMatched = x;
                    }
                }

                // A complete structure leaves msHighlighted as it was.
                if (inCompleteBlocks[indexMatched] > 0)
                {
                    msHighlighted = msIdPossibleList[indexMatched];
                }
                #endregion

            }
            #endregion

            #region SR Block: incomplete structure found on sneak + r-click

            // Without shift, inCompleteBlocks[0] is still 0, so this branch is only taken when
            // shift is held and the best candidate has missing blocks.
            if (byPlayer.WorldData.EntityControls.ShiftKey && inCompleteBlocks[indexMatched] > 0) // if a match is not found then continue to r-click functionality instead
            {
                #region SR-Block: highlight blocks for this ms

                // Highlighting is done by the server for this player only.
                if (Api.Side == EnumAppSide.Server)
                {
                    msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, Pos);
                }

                #endregion

                #region SR Block: return false so the player doesn't block place using the hotbar block

                return false;

                #endregion
            }
            #endregion

            else
            {
                #region shift + r-click handling 

                // Any earlier highlight is cleared on the server before the regular right-click
                // handling goes on.
                if (Api.Side == EnumAppSide.Server)
                {
                    msHighlighted?.ClearHighlights(Api.World, byPlayer);
                }
                #endregion

                #region shift + r-click handling

                // Without shift this returns false. With shift and a complete structure, it
                // returns true only for an empty hand.
                if (!byPlayer.WorldData.EntityControls.ShiftKey)
                {
                    return false; 
                }

                var slot = byPlayer.InventoryManager.ActiveHotbarSlot;

                //return nothing if theres nothing in hand (just in case)
                if (slot.Empty) {
                    return true; 
                }

                return false;
                #endregion

            }

        }

        /// <summary>
        /// Renames block codes in a structure's BlockNumbers using wildcard matching. Keys for
        /// which WildCardReplace returns null are left alone. Replacements are gathered first and
        /// applied afterwards, because the dictionary cannot be changed while it is being
        /// enumerated.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> replacedBlocks = new Dictionary<AssetLocation, AssetLocation>();

            foreach (var entry in ms.BlockNumbers)
            {
                var newLoc = WildcardUtil.WildCardReplace(entry.Key, search, replace);
                if (newLoc != null)
                {
                    replacedBlocks.Add(entry.Key, newLoc);
                }
            }

            foreach (var entry in replacedBlocks)
            {
                this.ChangeKeyInDict(ms.BlockNumbers, entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Moves a value from oldKey to newKey. Returns false and changes nothing when oldKey is
        /// missing. If newKey already exists, its value is overwritten.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (!dict.Remove(oldKey, out value))
                return false;

            dict[newKey] = value;
            return true;
        }

        #endregion

        #region Client Meshing: shelf
        //added 3.1.0
        /// <summary>
        /// Used to locally store worn item meshdata.
        /// </summary>
        protected Dictionary<string, MeshData> MeshCache => ObjectCacheUtil.GetOrCreate(Api, "meshesDisplay-" + ClassCode, () => new Dictionary<string, MeshData>());

        //added 3.1.0
        protected MeshData getMesh(ItemSlot slot)
        {
            // Only reads the cache and returns null on a miss; it never generates a mesh.
            string key = getMeshCacheKey(slot);
            MeshCache.TryGetValue(key, out var mesh);
            return mesh;
        }
        //added 3.1.0
        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            MeshData meshData = getMesh(slot);
            if (meshData != null)
            {
                return meshData;
            }
            ItemStack stack = slot.Itemstack;

            IContainedMeshSource meshSource = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshSource != null)
            {
                meshData = meshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
            }

            if (meshData == null)
            {
                ICoreClientAPI capi = Api as ICoreClientAPI;
                if (stack.Class == EnumItemClass.Block)
                {
                    meshData = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                }
                else
                {
                    // These must be set before TesselateItem, because the texture indexer reads
                    // them during tessellation.
                    nowTesselatingObj = stack.Collectible;
                    nowTesselatingShape = null;
                    if (stack.Item.Shape?.Base != null)
                    {
                        nowTesselatingShape = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                    }

                    capi.Tesselator.TesselateItem(stack.Item, out meshData, this);

                    // Sets every entry of the item mesh's render pass array to 2.
                    meshData.RenderPassesAndExtraBits.Fill((short)2);
                }
            }

            JsonObject attributes = stack.Collectible.Attributes;
            // Uses the attribute named by AttributeTransformCode when present. For
            // "onshelfTransform" it also accepts "onDisplayTransform".
            if (attributes != null && attributes[AttributeTransformCode].Exists)
            {
                ModelTransform transform = stack.Collectible.Attributes?[AttributeTransformCode].AsObject<ModelTransform>();
                // Fills unset transform fields with defaults before the transform is applied.
                transform.EnsureDefaultValues();

                meshData.ModelTransform(transform);
            }
            else if (AttributeTransformCode == "onshelfTransform")
            {
                //support "onDisplayTransform" as alias for "onshelfTransform"
                if (stack.Collectible.Attributes?["onDisplayTransform"].Exists == true)
                {
                    ModelTransform transform = stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
                    transform.EnsureDefaultValues();

                    meshData.ModelTransform(transform);
                }
            }

            string key = getMeshCacheKey(slot);
            // Stored under the same key that getMesh reads, so later calls and OnTesselation hit
            // the cache.
            MeshCache[key] = meshData;
            return meshData;
        }

        #endregion

        /// <summary>
        /// Looks the path up in the block atlas and inserts it if absent. If insertion fails, it
        /// logs a warning naming the block, the collectible and the path, and returns the atlas's
        /// unknown texture.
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
        /// Builds four matrices, one for each of slots 0 to 3. After the overrides below, every
        /// matrix translates by (0, about 0.288, 0.15), where 0.063125 + 0.225 ≈ 0.288, and then
        /// rotates 270° about the X axis around the block's centre column. So any slot shown with
        /// these matrices sits at the same spot above the block.
        /// </summary>
        protected virtual float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[4][];
            for (int index = 0; index < 4; index++)
            {
                float originX = ((index % 2 == 0) ? (0.3125f) : 0.6875f);
                float originY = 0.0631250036f;
                float originZ = ((index > 1) ? 0.6875f : 0.3125f);

                int randomRoation = GameMath.MurmurHash3Mod(Pos.X, Pos.Y + index * 50, Pos.Z, 30) - 15;
                ItemSlot slot = inventory[index];
                if (slot?.Itemstack?.Collectible?.Attributes != null && !slot.Itemstack.Collectible.Attributes["randomizeInDisplayCase"].AsBool(defaultValue: true))
                {
                    randomRoation = 0;
                }

                originX = 0f;
                originZ = 0.15f;

                Vec3f tmpVec = new Vec3f(1, 1, 1);

                float additionalYshifting = 0.225f;

                tfMatrices[index] = new Matrixf()
                    .Translate(originX, originY + additionalYshifting, originZ)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateXDeg(270f)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values
                ;
            }
            return tfMatrices;
        }

        /// <summary>
        /// Client-only redraw after an attribute update; it does nothing until Api is set.
        /// </summary>
        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            if (worldForResolving.Side == EnumAppSide.Client && Api != null)
            {
                updateMeshes();
                MarkDirty(true);
            }
        }

        #region Mesh and textures

        /// <summary>
        /// Regenerates the meshes of each stack on display
        /// </summary>
        public virtual void updateMeshes()
        {
            // Item meshes exist only on the client. Matrices are rebuilt after all slots so that
            // tfMatrices becomes non-null once any update has run.
            if (Api == null || Api.Side == EnumAppSide.Server) return;
            if (DisplayedItems == 0) return;

            for (int index = 0; index < DisplayedItems; index++)
            {
                updateMesh(index);
            }
            tfMatrices = genTransformationMatrices();
        }

        protected virtual void updateMesh(int index)
        {
            // Skips empty slots and stacks without a code, because getOrCreateMesh needs a stack.
            if (Api == null || Api.Side == EnumAppSide.Server) return;

            ItemStack slotStack = Inventory[index].Itemstack;
            if (slotStack == null || slotStack.Collectible?.Code == null)
            {
                return;
            }
            getOrCreateMesh(Inventory[index], index);
        }

        #endregion

        #region Client Meshing

        /// <summary>
        /// A collectible's own mesh source key takes priority. Otherwise the collectible's full
        /// code is used, so every stack of the same collectible shares one cached mesh.
        /// </summary>
        protected virtual string getMeshCacheKey(ItemSlot slot)
        {
            string key = "dravolor:rot";
            CollectibleObject collectible = slot.Itemstack.Collectible;
            if (collectible?.GetCollectibleInterface<IContainedMeshSource>() is IContainedMeshSource meshSource)
            {
                return meshSource.GetMeshCacheKey(slot);
            }
            if (slot?.Itemstack == null || collectible == null)
            {
                return key;
            }
            return collectible.Code.ToString();
        }

        #endregion

        #region Meshes

        /// <summary>
        /// Returns the vault's block mesh for the current material set. Meshes are cached per
        /// client under "blockManaVaultBlockMeshes", keyed by the nineteen materials joined with
        /// "-". With a tier 2 crystal the key runs
        /// "tier2-material1-tier2-material2-…-tier2-material22". Returns null when the block at
        /// this position is not a BlockStationManaVaultRM.
        /// </summary>
        private MeshData getMesh(ITesselatorAPI tesselator)
        {
            var meshesDisplay = ObjectCacheUtil.GetOrCreate(Api, "blockManaVaultBlockMeshes", () => new Dictionary<string, MeshData>());

            MeshData mesh = null;

            BlockStationManaVaultRM thisBlock = Api.World.BlockAccessor.GetBlock(Pos) as BlockStationManaVaultRM;

            if (thisBlock == null) { return null; }

            if (meshesDisplay.TryGetValue(swappablematerial1 + "-" + swappablematerial2 + "-" + swappablematerial3 + "-" + swappablematerial4 + "-" + swappablematerial5 + "-" + swappablematerial6 + "-" + swappablematerial7 + "-" + swappablematerial11 + "-" + swappablematerial12 + "-" + swappablematerial13 + "-" + swappablematerial14 + "-" + swappablematerial15 + "-" + swappablematerial16 + "-" + swappablematerial17 + "-" + swappablematerial18 + "-" + swappablematerial19 + "-" + swappablematerial20 + "-" + swappablematerial21 + "-" + swappablematerial22, out mesh))
            {
                return mesh;
            }

            // On a cache miss the mesh is generated once with the current materials and stored, so
            // each tier look is built at most once per client.
            return meshesDisplay[
                    swappablematerial1 + "-" +
                    swappablematerial2 + "-" +
                    swappablematerial3 + "-" +
                    swappablematerial4 + "-" +
                    swappablematerial5 + "-" +
                    swappablematerial6 + "-" +
                    swappablematerial7 + "-" +
                    swappablematerial11 + "-" +
                    swappablematerial12 + "-" +
                    swappablematerial13 + "-" +
                    swappablematerial14 + "-" +
                    swappablematerial15 + "-" +
                    swappablematerial16 + "-" +
                    swappablematerial17 + "-" +
                    swappablematerial18 + "-" +
                    swappablematerial19 + "-" +
                    swappablematerial20 + "-" +
                    swappablematerial21 + "-" +
                    swappablematerial22

                    ] =
                (thisBlock)
                .GenMesh(Api as ICoreClientAPI, 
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

        }
        /// <summary>
        /// Converts the world-edit rotation to radians and subtracts it. A 90° rotation lowers the
        /// angle by about 1.5708, and the result is written back to the tree.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * ((float)Math.PI / 180f);
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            MeshAngleRad -= degreeRotation * ((float)Math.PI / 180f);
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        #endregion
        /// <summary>
        /// Adds the block mesh for the current materials, plus the crystal from slot 1 placed with
        /// that slot's matrix. getMesh(slot) only reads the cache, so a crystal whose mesh was
        /// never built logs a warning instead of being drawn. Returning true tells the engine to
        /// skip the default block mesh.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            MeshData mesh = getMesh(tessThreadTesselator);

            rotateDegrees += 0.0025f;

            ItemSlot itemSlot = this.Inventory[SlotManaLacrimaInput - SelectionBoxIndexOffset];

            if (!itemSlot.Empty && tfMatrices != null)
            {
                MeshData mesh2 = this.getMesh(itemSlot);
                if (mesh2 != null)
                {
                    // Cloned so that placing it with the matrix leaves the shared cached mesh
                    // unchanged.
                    mesher.AddMeshData(mesh2.Clone(), this.tfMatrices[SlotManaLacrimaInput - SelectionBoxIndexOffset], 1);
                }
                else
                {
                    Api.Logger.Warning("ManaVault: getMesh() returned null for item {0}", new object[] { itemSlot.Itemstack?.Collectible?.Code });
                }
            }

            if (mesh != null)
            {
                mesher.AddMeshData(mesh.Clone(), 1);
            }

            return true;
        }

        #region Upgrades and Processing

        /// <summary>
        /// Maps the crystal tier (0 to 3) to a material set. Only material1 is checked to decide
        /// whether all nineteen strings need rewriting. MarkDirty(true) runs in whichever branch
        /// matches, so it fires on every tick, changed or not. Because getMesh keys on these
        /// strings, the next tessellation picks up the new look.
        /// </summary>
        private void OnGameTick500(float dt)
        {
            if (this.HasManaLacrima() == 1)
            {
                if (!this.swappablematerial1.Equals("tier1-material1"))
                {
                    this.swappablematerial1 = "tier1-material1";
                    this.swappablematerial2 = "tier1-material2";
                    this.swappablematerial3 = "tier1-material3";
                    this.swappablematerial4 = "tier1-material4";
                    this.swappablematerial5 = "tier1-material5";
                    this.swappablematerial6 = "tier1-material6";
                    this.swappablematerial7 = "tier1-material7";
                    this.swappablematerial11 = "tier1-material11";
                    this.swappablematerial12 = "tier1-material12";
                    this.swappablematerial13 = "tier1-material13";
                    this.swappablematerial14 = "tier1-material14";
                    this.swappablematerial15 = "tier1-material15";
                    this.swappablematerial16 = "tier1-material16";
                    this.swappablematerial17 = "tier1-material17";
                    this.swappablematerial18 = "tier1-material18";
                    this.swappablematerial19 = "tier1-material19";
                    this.swappablematerial20 = "tier1-material20";
                    this.swappablematerial21 = "tier1-material21";
                    this.swappablematerial22 = "tier1-material22";
                }
 
                MarkDirty(true);
            }
            if (this.HasManaLacrima() == 2)
            {
                if (!this.swappablematerial1.Equals("tier2-material1"))
                {
                    this.swappablematerial1 = "tier2-material1";
                    this.swappablematerial2 = "tier2-material2";
                    this.swappablematerial3 = "tier2-material3";
                    this.swappablematerial4 = "tier2-material4";
                    this.swappablematerial5 = "tier2-material5";
                    this.swappablematerial6 = "tier2-material6";
                    this.swappablematerial7 = "tier2-material7";
                    this.swappablematerial11 = "tier2-material11";
                    this.swappablematerial12 = "tier2-material12";
                    this.swappablematerial13 = "tier2-material13";
                    this.swappablematerial14 = "tier2-material14";
                    this.swappablematerial15 = "tier2-material15";
                    this.swappablematerial16 = "tier2-material16";
                    this.swappablematerial17 = "tier2-material17";
                    this.swappablematerial18 = "tier2-material18";
                    this.swappablematerial19 = "tier2-material19";
                    this.swappablematerial20 = "tier2-material20";
                    this.swappablematerial21 = "tier2-material21";
                    this.swappablematerial22 = "tier2-material22";
                }

                MarkDirty(true);
            }
            if (this.HasManaLacrima() == 3)
            {
                if (!this.swappablematerial1.Equals("tier3-material1"))
                {
                    this.swappablematerial1 = "tier3-material1";
                    this.swappablematerial2 = "tier3-material2";
                    this.swappablematerial3 = "tier3-material3";
                    this.swappablematerial4 = "tier3-material4";
                    this.swappablematerial5 = "tier3-material5";
                    this.swappablematerial6 = "tier3-material6";
                    this.swappablematerial7 = "tier3-material7";
                    this.swappablematerial11 = "tier3-material11";
                    this.swappablematerial12 = "tier3-material12";
                    this.swappablematerial13 = "tier3-material13";
                    this.swappablematerial14 = "tier3-material14";
                    this.swappablematerial15 = "tier3-material15";
                    this.swappablematerial16 = "tier3-material16";
                    this.swappablematerial17 = "tier3-material17";
                    this.swappablematerial18 = "tier3-material18";
                    this.swappablematerial19 = "tier3-material19";
                    this.swappablematerial20 = "tier3-material20";
                    this.swappablematerial21 = "tier3-material21";
                    this.swappablematerial22 = "tier3-material22";
                }

                MarkDirty(true);
            }

            if (this.HasManaLacrima() == 0) //nothing
            {
                if (!this.swappablematerial1.Equals("material1"))
                {
                    this.swappablematerial1 = "material1";
                    this.swappablematerial2 = "material2";
                    this.swappablematerial3 = "material3";
                    this.swappablematerial4 = "material4";
                    this.swappablematerial5 = "material5";
                    this.swappablematerial6 = "material6";
                    this.swappablematerial7 = "material7";
                    this.swappablematerial11 = "material11";
                    this.swappablematerial12 = "material12";
                    this.swappablematerial13 = "material13";
                    this.swappablematerial14 = "material14";
                    this.swappablematerial15 = "material15";
                    this.swappablematerial16 = "material16";
                    this.swappablematerial17 = "material17";
                    this.swappablematerial18 = "material18";
                    this.swappablematerial19 = "material19";
                    this.swappablematerial20 = "material20";
                    this.swappablematerial21 = "material21";
                    this.swappablematerial22 = "material22";
                }

                MarkDirty(true);
            }
        }
        private void OnGameTickEssenceProcessing(float dt)
        {

        }
        /// <summary>
        /// Client-side cleanup: once shift is released, any structure highlight is cleared for the
        /// local player.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (Api.World.Side.IsClient())
            {
                var player = capi.World.Player;
                bool shift = player.WorldData.EntityControls.ShiftKey;
                var h = msHighlighted;
                if (!shift && h != null)
                {
                    h.ClearHighlights(Api.World, player);
                }
            }
        }

        /// <summary>
        /// Starts the "spin" animation while a crystal of a known tier is present and stops it when
        /// the slot reads as tier 0. It returns early when there is no animation util.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            if (Api.World.Side.IsClient())
            {
                //start
                if (this.Block != null && this.HasManaLacrima() != 0)
                {
                    if (Api?.World != null)
                    {
                        BEBehaviorAnimatable behavior = GetBehavior<BEBehaviorAnimatable>();
                        BlockEntityAnimationUtil anim = behavior.animUtil;

                        if (this.animUtil == null)
                        {
                            return;
                        }

                        // Starts the animation only if it is not already running, so repeated
                        // ticks do not restart it.
                        if (!this.animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                        {
                            RMReferences.Logger("-------------------------- start: clientside anim");
                            this.animUtil.StartAnimation(new AnimationMetaData()
                            {
                                Animation = "spin",
                                Code = "spin",
                                AnimationSpeed = 0.05f,
                                EaseInSpeed = 10000,
                                EaseOutSpeed = 10000,
                                Weight = 1.0f,
                                BlendMode = EnumAnimationBlendMode.AddAverage
                            });
                        }
                    }
                }

                //stop
                if (this.Block != null && this.HasManaLacrima() == 0)
                {
                    BEBehaviorAnimatable behavior = GetBehavior<BEBehaviorAnimatable>();
                    BlockEntityAnimationUtil anim = behavior.animUtil;

                    if (this.animUtil == null)
                    {
                        return;
                    }

                    if (this.animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                    {
                        RMReferences.Logger("-------------------------- stop: clientside anim");
                        this.animUtil.StopAnimation("spin");
                    }
                }
            }
        }
        #endregion

        #region General Helpers

        /// <summary>
        /// Sends a language key as a message packet. It does this only when called on the client;
        /// on the server it does nothing.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, String messageIn)
        {

            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        /// <summary>
        /// Returns 1, 2 or 3 for a crystal item whose second dash-separated code part is "tier1",
        /// "tier2" or "tier3". It returns 0 for an empty slot, a non-crystal item or any other tier
        /// text. For example, a code ending "-tier2" gives 2.
        /// </summary>
        public int HasManaLacrima()
        {
            int hasManaLacrima = 0; //by default

            if (!this.inventory[this.SlotManaLacrimaInput - SelectionBoxIndexOffset].Empty)
            {
                var slot = this.inventory[this.SlotManaLacrimaInput - SelectionBoxIndexOffset];

                if (slot.Itemstack.Item is ItemManaLacrimaRM)
                {
                    string itemstackType = slot.Itemstack.Collectible.FirstCodePart(1);

                    if (itemstackType.Equals("tier1"))
                    {
                        hasManaLacrima = 1;
                    }
                    else if (itemstackType.Equals("tier2"))
                    {
                        hasManaLacrima = 2;
                    }
                    else if (itemstackType.Equals("tier3"))
                    {
                        hasManaLacrima = 3;
                    }
                }
            }

            return hasManaLacrima;
        }

        /// <summary>
        /// Reads the stored mana attribute from the crystal in slot 1. Returns 0 when the slot is
        /// empty or the attribute is missing.
        /// </summary>
        public int GetStoredCurrentMana()
        {
            int currentStoredMana = 0;

            if (!this.inventory[this.SlotManaLacrimaInput - SelectionBoxIndexOffset].Empty)
            {
                ItemStack heldMLStack = inventory[SlotManaLacrimaInput - SelectionBoxIndexOffset].Itemstack;

                currentStoredMana = heldMLStack.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0);
            }

            return currentStoredMana;
        }

        /// <summary>
        /// Picks the configured maximum by a "-tierN" substring of the code path. Only the first
        /// match counts, and an empty slot or an unmatched code gives 0.
        /// </summary>
        public int GetStoredMaxMana()
        {
            int maxStoredMana = 0;

            ItemSlot slot = inventory[SlotManaLacrimaInput - SelectionBoxIndexOffset];

            if (!slot.Empty)
            {
                ItemStack itemStack = slot.Itemstack;
                string s = itemStack.Collectible.Code.Path;

                if (s.Contains("-tier1"))
                {
                    maxStoredMana = DravoLor.config.ITEM_MANALACRIMA_TIER1_MAXMANA;
                }
                else if (s.Contains("-tier2"))
                {
                    maxStoredMana = DravoLor.config.ITEM_MANALACRIMA_TIER2_MAXMANA;
                }
                else if (s.Contains("-tier3"))
                {
                    maxStoredMana = DravoLor.config.ITEM_MANALACRIMA_TIER3_MAXMANA;
                }

            }

            return maxStoredMana;
        }

        #endregion

    }
}
