/*
 * Runs an essence-powered furnace block entity. Every 500 ms it works out which kind of essence
 * provider sits at the linked position and reskins the furnace to match. It then either repairs a
 * grimoire placed in input slot 0, or maps the input's hyphen-free code path to a recipe and turns
 * it into output items in slots 11 to 18. Recipe state (time, cost, required essence type, output
 * id and amount) lives in properties that are saved in tree attributes, shown in the hover text
 * and cleared together by ResetEssenceAndItemInfo; a total time of zero means no recipe is chosen
 * yet. Completing a cycle, charging essence and moving items happen only on the server, while the
 * client builds and caches meshes and drives dialogs and multiblock highlights. Selection box 3
 * maps to the input slot and lower box indices open the output dialog.
 */
using Cairo;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// The constructor builds the 64-slot inventory and Initialize wires up the ticks and client
    /// listeners. The two 500 ms tick handlers carry all processing state forward, and tree
    /// attributes keep it across saves.
    /// </summary>
    public class BlockEntityStationArclightFurnaceRM : BEMSEssenceConsumerRM
    {
        /// <summary>
        /// Holds the class name as text; nameof makes it follow a rename of the class.
        /// </summary>
        public static string NAME { get; } = nameof(BlockEntityStationArclightFurnaceRM);

        //
        // GUI
        //

        private GuiDialogStationArclightFurnaceRM clientDialog;

        /// <summary>
        /// Collectible being tesselated right now. getOrCreateMesh sets it just before
        /// TesselateItem so the texture indexer below can read that collectible's textures, and
        /// getOrCreateTexPos names it in its warning.
        /// </summary>
        protected CollectibleObject nowTesselatingObj;
        /// <summary>
        /// One transform per display position, rebuilt by updateMeshes through
        /// genTransformationMatrices. OnTesselation reads only entry 0, and only once this array is
        /// non-null.
        /// </summary>
        protected float[][] tfMatrices;
        /// <summary>
        /// Client-side mesh fetched by initShelf from the thaumic foundry core block, built
        /// together with the rotation matrix in mat.
        /// </summary>
        private MeshData mesh;
        /// <summary>
        /// Read from the "type" attribute of the stack that placed the block; initShelf does
        /// nothing while it is null.
        /// </summary>
        private string type;
        private string material;
        /// <summary>
        /// Matrix that turns by MeshAngleRad around the block centre, built alongside mesh in
        /// initShelf.
        /// </summary>
        private float[] mat;

        /// <summary>
        /// Elapsed processing time in seconds, raised by the dt of each 500 ms tick while enough
        /// essence is available. It is compared, floored, against
        /// EssenceInfusionTotalTimeToCompleteRecipe and set back to 0 on completion, on a provider
        /// change and when the output has no room.
        /// </summary>
        public float EssenceProcessingTimeCurrent { get; set; }
        /// <summary>
        /// Like EssenceProcessingItemCost, it is saved, loaded, copied into the dialog tree and set
        /// to 0 with the rest of the recipe state.
        /// </summary>
        public float EssenceProcessingTimeMax { get; set; }
        /// <summary>
        /// Kind of provider now linked, stored as an ELinkedEssenceProvider name (none, neutral,
        /// light or dark). OnGameTick500 derives it from the block at ConnectedEssenceProviderPos
        /// and also uses it to pick the body materials.
        /// </summary>
        public string CurrentLinkedEssenceProvider { get; set; }
        /// <summary>
        /// Last provider kind seen by the processing tick. When it differs from
        /// CurrentLinkedEssenceProvider, the tick clears the recipe state and copies the current
        /// value over, so a cycle set up for one essence kind never finishes on another.
        /// </summary>
        public string PreviousLinkedEssenceProvider { get; set; }
        public float EssenceProcessingItemCost { get; set; }
        /// <summary>
        /// Seconds the chosen recipe needs. A value of 0 means no cycle is active: the processing
        /// tick then picks a recipe, and ResetEssenceAndItemInfo does nothing.
        /// </summary>
        public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }
        /// <summary>
        /// EEssenceAttunement name that the connected provider must supply;
        /// IsConnectedProviderCorrectEssenceType checks against it before each completion.
        /// </summary>
        public string EssenceInfusionRequiredEssenceType { get; set; }
        /// <summary>
        /// Essence charged per completed cycle; time only advances while
        /// EssenceProviderAvailableEssenceAmount is at least this much.
        /// </summary>
        public int EssenceInfusionRequiredEssenceAmount { get; set; }
        /// <summary>
        /// Output as "domain:path", resolved first as an item and then as a block. For a grimoire
        /// repair it holds the grimoire's own code.
        /// </summary>
        public string EssenceInfusionOutputItemId { get; set; }
        /// <summary>
        /// Items produced per recipe cycle, and durability added per grimoire repair cycle; a reset
        /// puts it back to 1.
        /// </summary>
        public int EssenceInfusionOutputAmount { get; set; }

        /// <summary>
        /// Part of the mesh cache name, so all furnaces of this class share one item mesh cache.
        /// </summary>
        public virtual string ClassCode => InventoryClassName;
        /// <summary>
        /// Equal to the slot count of 64, so updateMeshes and the transform-event handler walk
        /// every slot, not only the one that is drawn.
        /// </summary>
        public virtual int DisplayedItems => Inventory.Count;
        /// <summary>
        /// Texture source handed to TesselateItem. A texture code is looked up in the collectible's
        /// own textures, then under "all", then in the item's base shape, and finally used as an
        /// asset path by itself.
        /// </summary>
        public override TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // getOrCreateMesh sets nowTesselatingObj only on its item branch before
                // tesselating, so during that call the Item cast is the one taken.
                IDictionary<string, CompositeTexture> shapeTextures = nowTesselatingObj is Item ? (nowTesselatingObj as Item).Textures : (nowTesselatingObj as Block).Textures;
                CompositeTexture tex;
                AssetLocation loc = null;

                if (shapeTextures.TryGetValue(textureCode, out tex)) loc = tex.Baked.BakedName;
                if (loc == null && shapeTextures.TryGetValue("all", out tex))
                {
                    loc = tex.Baked.BakedName;
                }
                if (loc == null)
                {
                    // nowTesselatingShape stays null for items without a base shape, and then this
                    // step is skipped.
                    nowTesselatingShape?.Textures.TryGetValue(textureCode, out loc);
                }
                if (loc == null)
                {
                    loc = new AssetLocation(textureCode);
                }
                // Every path ends in an atlas position; getOrCreateTexPos falls back to the
                // unknown texture when the location cannot be inserted.
                return getOrCreateTexPos(loc);
            }
        }
        /// <summary>
        /// Lists slot ids 0 through 63, which is every slot of the 64-slot inventory, in a new
        /// array on each read. initShelf caps any slot not in this list at stack size 0, and
        /// TryPutInput refuses such slots.
        /// </summary>
        public int[] UsableSlots
        {
            get
            {
                int[] rtrn = new int[64];
                for (int i = 0; i < 64; i++)
                {
                    rtrn[i] = i;
                }
                return rtrn;
            }
        }
        /// <summary>
        /// Output slots used by processing: 11 + i for i from 0 to 7, giving 11 through 18.
        /// CanOutputItem and ConsumeEssenceAndItemInputToProcessOutput look only at these, and the
        /// input slot 0 is not among them.
        /// </summary>
        public int[] UsableOutputSlots
        {
            get
            {
                int[] rtrn = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    rtrn[i] = 11 + i;
                }
                return rtrn;
            }
        }
        /// <summary>
        /// Y rotation in radians used by initShelf's matrix; OnTransformed(tree, ...) lowers it by
        /// the rotation applied to the block.
        /// </summary>
        public float MeshAngleRad { get; set; }
        /// <summary>
        /// Five material names that together key the body mesh cache and are passed to GenMesh.
        /// OnGameTick500 swaps all five to a provider-specific set, and they are saved under
        /// "material1" to "material5".
        /// </summary>
        public string swappablematerial1 = "material1";
        public string swappablematerial2 = "material2";
        public string swappablematerial3 = "material3";
        public string swappablematerial4 = "material4";
        public string swappablematerial5 = "material5";
        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.45999998f;
        /// <summary>
        /// Index of the single input slot. OnNewSlot makes this slot an
        /// ItemSlotArclightFurnaceInput, and selection box 3 maps onto it because the interaction
        /// code subtracts 3 from the box index.
        /// </summary>
        public int SlotInput = 0;
        protected string ThaumicWorkbenchInventoryIDTextOnly { get; } = "thaumicworkbenchinventoryid";
        /// <summary>
        /// Attribute keys copied from an eldrathium armor input onto newly started output stacks,
        /// so the output carries the same soulbound flag and player id.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        public override InventoryBase Inventory => inventory;
        /// <summary>
        /// Also reused as ClassCode, so this name appears in the shared mesh cache name.
        /// </summary>
        public override string InventoryClassName => "StationThaumicWorkbenchContents";
        /// <summary>
        /// Title handed to GuiDialogStationArclightFurnaceRM when the output dialog opens.
        /// </summary>
        public virtual string DialogTitle
        {
            get
            {
                return Lang.Get("Output");
            }
        }
        /// <summary>
        /// Essence the linked provider holds, as last read. Time only advances while this is at
        /// least EssenceInfusionRequiredEssenceAmount. The recipe path refreshes it every tick
        /// through GetConnectedProviderAvailableEssence. Grimoire repair reads it when setting up a
        /// cycle, and OnGameTick500 reads it for an essence nexus with a filled lacrima slot.
        /// </summary>
        public float EssenceProviderAvailableEssenceAmount { get; set; }

        public BlockEntityStationArclightFurnaceRM() : base()
        {
            // MaxSlots is set first because it sizes the inventory built on the next line.
            this.MaxSlots = 64;
            // InventoryGeneric calls OnNewSlot for each slot id here; SlotInput already holds 0
            // because field initializers run before the constructor body.
            this.inventory = new InventoryGeneric(this.MaxSlots, null, null, new NewSlotDelegate(this.OnNewSlot));
            // Slot changes refresh the dialog values and meshes and mark the chunk for saving
            // through OnSlotModified.
            this.inventory.SlotModified += new Action<int>(this.OnSlotModified);
            this.inventory.OnInventoryClosed += new OnInventoryClosedDelegate(this.OnInventoryClosed);
            this.inventory.OnInventoryOpened += new OnInventoryOpenedDelegate(this.OnInvOpened);
        }

        /// <summary>
        /// Order matters here. Base setup comes first. Then the inventory gets a position-based id,
        /// multiblock templates are loaded from block attributes and the two 500 ms ticks start.
        /// Only the client builds meshes and listens for transform events.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            this.capi = api as ICoreClientAPI;
            // Both provider fields start at none unless a saved tree already set them. Once
            // OnGameTick500 resolves a new provider, the processing tick sees them differ, clears
            // any recipe state once and records the new kind.
            CurrentLinkedEssenceProvider ??= ELinkedEssenceProvider.none.ToString();
            PreviousLinkedEssenceProvider ??= CurrentLinkedEssenceProvider;
            this.inventory.Pos = Pos;
            // The id includes the block position, e.g. "arclightfurnaceinventoryid-100/64/-20" at
            // X 100, Y 64, Z -20, so each furnace gets its own inventory id.
            this.inventory.LateInitialize("arclightfurnaceinventoryid" + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            //
            // MULTIBLOCK STRUCTURES
            //
            if (Block.Attributes != null)
            {
                // Each listed structure is parsed, prepared with InitForUse(0) and added to the
                // list for its school; Interact later picks one list by a word in the block code.
                // A block without one of these attributes leaves that list as it was.
                if (Block.Attributes["multiblockStructuresAlteration"].Exists)
                {
                    foreach (JsonObject jsonObject in Block.Attributes["multiblockStructuresAlteration"].AsArray())
                    {
                        MultiblockStructure ms = jsonObject.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListAlteration.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresInvocation"].Exists)
                {
                    foreach (JsonObject jsonObject in Block.Attributes["multiblockStructuresInvocation"].AsArray())
                    {
                        MultiblockStructure ms = jsonObject.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListInvocation.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresEnchantment"].Exists)
                {
                    foreach (JsonObject jsonObject in Block.Attributes["multiblockStructuresEnchantment"].AsArray())
                    {
                        MultiblockStructure ms = jsonObject.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListEnchantment.Add(ms);
                    }
                }
                if (Block.Attributes["multiblockStructuresConjuration"].Exists)
                {
                    foreach (JsonObject jsonObject in Block.Attributes["multiblockStructuresConjuration"].AsArray())
                    {
                        MultiblockStructure ms = jsonObject.AsObject<MultiblockStructure>(null);
                        ms.InitForUse(0);
                        msPossibleListConjuration.Add(ms);
                    }
                }
            }

            //
            // SERVER AND CLIENT TICKS
            //
            RegisterGameTickListener(OnGameTick500, 500);
            // Both handlers run every 500 ms on both sides, so dt is about 0.5 s and a 10-second
            // recipe needs about twenty processing ticks.
            RegisterGameTickListener(OnGameTickEssenceProcessing, 500);

            //
            // CLIENT TICKS ONLY
            //
            if (api.World.Side.IsClient()) RegisterGameTickListener(OnGameTickHighlights, 500);

            //
            // BLOCK SPECIFICS
            //
            if (this.PowerStatus == null || this.PowerStatus == EOculusCorePowerStatus.incomplete.ToString()) this.PowerStatus = EArclightFurnacePowerStatus.idle.ToString();

            //
            // SHELF
            //
            if (this.mesh == null && this.type != null) initShelf();

            //
            // GEN JSON TRANSFORM
            //
            if (capi != null)
            {
                // On the client, meshes are built up front so the first tesselation can show a
                // stored item. The bus listener then keeps them current when transforms are
                // edited. Just before this, a missing or "incomplete" PowerStatus was replaced
                // with idle.
                updateMeshes();

                api.Event.RegisterEventBusListener(OnEventBusEvent, 0.5, null);
            }
        }

        /// <summary>
        /// Reacts only to the three transform-editing events, and only on the client with items
        /// stored and the local player within 20 blocks. Cached meshes for filled slots are removed
        /// so getOrCreateMesh rebuilds them with the edited transform, and then the block is
        /// redrawn.
        /// </summary>
        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms")
            {
                return;
            }
            if (capi == null || Inventory.Empty)
            {
                return;
            }
            EntityPos selfPos = capi.World.Player.Entity.Pos;
            // Distance from the block to the local player; furnaces farther than 20 blocks keep
            // their cached meshes.
            if (Pos.DistanceTo(selfPos.X, selfPos.Y, selfPos.Z) > 20f)
            {
                return;
            }

            //
            // GRIMOIRE STORAGE
            //
            for (int i = 0; i < DisplayedItems; i++)
            {
                if (!Inventory[i].Empty)
                {
                    string meshCacheKey = this.getMeshCacheKey(this.Inventory[i]);
                    // Every furnace of this class shares this cache, so removing a key also makes
                    // other furnaces that show the same item rebuild it.
                    this.MeshCache.Remove(meshCacheKey);
                }
            }
            updateMeshes();

            MarkDirty(true);
        }

        /// <summary>
        /// Does work only for a BlockStationThaumicFoundryCoreRM with a type set. On the client it
        /// fetches that block's mesh and builds its rotation matrix; on both sides it blocks the
        /// slots outside UsableSlots.
        /// </summary>
        private void initShelf()
        {
            if (this.Api == null || this.type == null || !(this.Block is BlockStationThaumicFoundryCoreRM)) { return; }
            if (this.Api.Side == EnumAppSide.Client)
            {
                this.mesh = (this.Block as BlockStationThaumicFoundryCoreRM).GetOrCreateMesh(this.type, this.material);
                // Moves to the block centre, turns about Y and moves back, so the mesh spins in
                // place rather than around a corner.
                this.mat = Matrixf.Create().
                    Translate(0.5f, 0.5f, 0.5f).
                    RotateY(this.MeshAngleRad).
                    Translate(-0.5f, -0.5f, -0.5f).
                    Values;
            }
            int[] slots = this.UsableSlots;
            for (int i = 0; i < this.Inventory.Count; i++)
            {
                if (!slots.Contains(i))
                {
                    // A max stack size of 0 keeps anything from being put in the slot. Since
                    // UsableSlots covers all 64 ids, no slot is affected.
                    this.Inventory[i].MaxSlotStackSize = 0;
                }
            }
        }

        //
        // Main Hover Block Info
        //
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            #region Magic Unlock Locked
            //
            // Magic Unlock Locked
            //
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")
            )
            {
                // Hover text is built in sections separated by rule lines. A player whose watched
                // attributes lack the unlock flag, or hold it as false, sees only this message.
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }
            #endregion

            //
            // Spacer
            //
            dsc.AppendLine("================================");

            //
            // STANDARD BLOCK INFO
            //
            if (Block != null)
            {
                // Counts 1 when a provider position is set and 0 otherwise. At 1 the "full" text
                // is appended, since the furnace holds a single provider position.
                int numberOfOculusStationsOnEssenceGenerator = 0;
                if (ConnectedEssenceProviderPos != null)
                {
                    numberOfOculusStationsOnEssenceGenerator++;
                }
                if (numberOfOculusStationsOnEssenceGenerator == 1)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + numberOfOculusStationsOnEssenceGenerator + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + numberOfOculusStationsOnEssenceGenerator);
                }

                dsc.AppendLine("================================");

                // Sneaking while linked adds the leyline info for the provider position.
                if (forPlayer.Entity.Controls.Sneak && numberOfOculusStationsOnEssenceGenerator > 0)
                {
                    AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
                    dsc.AppendLine("================================");
                }
            }

            //
            // OCULUS BLOCK STATUSES
            //
            string[] ss = new string[]
            {
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + ".",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + "..",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + "..."
            };
            // Status text follows PowerStatus; any value other than idle or essenceinfusion keeps
            // the "unknown" lines.
            if (PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
            {
                ss = new string[]
                {
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + ".",
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + "..",
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + "..."
                };
            }
            if (PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
            {
                ss = new string[]
                {
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + ".",
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + "..",
                    Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + "..."
                };
            }
            // Cycles one, two and three dots once per second: index = floor(elapsed ms / 1000) mod
            // 3. For example, 7,500 ms gives 7.5 mod 3 = 1.5, so index 1 and two dots.
            dsc.AppendLine(ss[(int)((this.Api.World.ElapsedMilliseconds / 1000f) % (float)ss.Length)]);


            //
            // OCULUS BLOCK USER HELP
            //
            if (ConnectedEssenceProviderPos == null)
            {
                dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Connect to an essence generator.</font>"));
            }
            else
            {
                // The hint depends on the link first and on the input slot second.
                if (Inventory[SlotInput].Empty)
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Throw catalyst into the opening.</font>"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Currently infusing essence.</font>"));
                }
            }

            dsc.AppendLine("================================");

            //
            // ESSENCE INFUSION
            //
            if (!Inventory[SlotInput].Empty && EssenceInfusionTotalTimeToCompleteRecipe > (int)Math.Floor(EssenceProcessingTimeCurrent))
            {
                // Shown while an input is present and the floored elapsed time is still below the
                // recipe time. With no cycle chosen the total is 0, so this section is skipped.
                dsc.AppendLine(Lang.Get("Processing: <font color=\"#99c9f9\">{0} x{1}</font>", Inventory[SlotInput].GetStackName(), Inventory[SlotInput].StackSize));

                dsc.AppendLine(Lang.Get("Essence Cost: <font color=\"#99c9f9\">{0}</font>", EssenceInfusionRequiredEssenceAmount));

                dsc.AppendLine("================================");

                dsc.AppendLine(Lang.Get("Time Remaining: <font color=\"#99c9f9\">{0}</font>", RMUtilities.CalculateTime(EssenceInfusionTotalTimeToCompleteRecipe, (float)Math.Floor(EssenceProcessingTimeCurrent))));

                // The total multiplies the per-cycle time by the stack size, since each cycle uses
                // one item; 10 s with 4 items passes 40 to CalculateTime.
                dsc.AppendLine(Lang.Get("Total Time: <font color=\"#99c9f9\">{0}</font>", RMUtilities.CalculateTime((EssenceInfusionTotalTimeToCompleteRecipe * Inventory[SlotInput].StackSize), (float)Math.Floor(EssenceProcessingTimeCurrent))));

                // Same item-then-block resolution as the processing tick. An id that resolves to
                // neither is logged and ends the hover text here, so the later sections are not
                // shown.
                AssetLocation outputId = new AssetLocation(EssenceInfusionOutputItemId);
                Item item = Api.World.GetItem(outputId);
                Block block = Api.World.GetBlock(outputId);

                ItemStack outputStack = null;

                if (item != null)
                {
                    outputStack = new ItemStack(item, 1);
                }
                else if (block != null)
                {
                    outputStack = new ItemStack(block, 1);
                }
                else
                {
                    RMReferences.Logger($"Could not resolve item or block for: {(string)outputId}");
                    return;
                }

                dsc.AppendLine(Lang.Get("Output: <font color=\"#99c9f9\">{0} x{1}</font>", outputStack.GetName(), EssenceInfusionOutputAmount));

                dsc.AppendLine("================================");
            }

            //
            // ESSENCE INFUSION CATALYST NOT GRIMOIRE
            //
            if (!Inventory[SlotInput].Empty 
                && EssenceInfusionRequiredEssenceAmount == 0
                && Inventory[SlotInput].Itemstack?.Collectible?.Code?.Path != null 
                && !Inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("grimoire-"))
            {
                // Flags an input that has not produced an essence cost, meaning no recipe matched
                // it, unless its path contains "grimoire-". A grimoire at full durability also
                // keeps the cost at 0 and is exempt through that path check.
                dsc.AppendLine("<font color=\"#ff8484\">Invalid catalyst.</font>");
                dsc.AppendLine("================================");
            }

            //
            // ECONOMY CHECKS
            //

            #region Infusion requires too much essence
            //
            // Infusion requires too much essence Warning
            //
            if (!Inventory[SlotInput].Empty)
            {
                if (ConnectedEssenceProviderPos != null)
                {
                    // Starts at 0 and is overwritten by whichever provider type is found at the
                    // linked position; if none matches, any positive cost shows the warning.
                    int amountEssencePosition = 0;

                    BlockEntityStationObeliskRM obeliskBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                    if (obeliskBE != null)
                    {
                        amountEssencePosition = obeliskBE.StoredEssenceCurrent;
                    }

                    BlockEntityStationCelestialPrismRM celestialPrismBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                    if (celestialPrismBE != null)
                    {
                        amountEssencePosition = celestialPrismBE.StoredEssenceCurrent;
                    }

                    BlockEntityStationDevouringVoidRM devouringVoidBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                    if (devouringVoidBE != null)
                    {
                        amountEssencePosition = devouringVoidBE.StoredEssenceCurrent;
                    }

                    BlockEntityStationEssenceNexusRM essenceNexusBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                    if (essenceNexusBE != null)
                    {
                        amountEssencePosition = essenceNexusBE.StoredEssenceCurrent;
                    }

                    // Needs a cost above the stored amount, so an input with no cycle set (cost 0)
                    // never triggers the warning.
                    if (EssenceInfusionRequiredEssenceAmount > amountEssencePosition)
                    {
                        dsc.AppendLine(Lang.Get("<font color=\"#ff8484\">Not enough essence to process!</font>"));
                        dsc.AppendLine("================================");
                    }
                }
            }
            #endregion

            //
            // GRIMOIRE DURABILITY
            //
            if (!Inventory[SlotInput].Empty)
            {
                ItemSlot slot = Inventory[SlotInput];
                ItemStack stack = slot.Itemstack;

                if (stack.Collectible != null)
                {
                    CollectibleObject collectible = stack.Collectible;

                    if (collectible.Code != null)
                    {
                        AssetLocation code = collectible.Code;

                        if (code.Path != null)
                        {
                            string itemPath = code.Path;

                            // Grimoires are recognised here by path; the processing tick instead
                            // tests for ItemGrimoireRM.
                            if (itemPath.Contains("grimoire-"))
                            {
                                int durability = collectible.GetRemainingDurability(stack);
                                int maxDurability = collectible.GetMaxDurability(stack);

                                // Percentage of durability left, e.g. 30 of 120 gives 25.
                                float percent = (float)durability / maxDurability * 100f;

                                dsc.AppendLine($"<font color=\"#ff8484\">Grimoire durability: {durability}/{maxDurability} ( {percent}%)</font>");
                                dsc.AppendLine("================================");
                            }
                        }
                    }
                }
            }
        }

        //
        // Data Transfer
        //
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            // Keys match ToTreeAttributes one for one, so renaming a key in only one of them loses
            // that value on load. Materials fall back to their base names, power status to idle
            // and numbers to 0; the provider, essence-type and output strings are read without a
            // default.
            base.FromTreeAttributes(tree, worldForResolving);

            // INVENTORY
            this.inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            if (this.Api != null)
            {
                // Loaded stacks are resolved against the world only when Api is already set.
                this.inventory.AfterBlocksLoaded(this.Api.World);
            }

            //transforms
            this.swappablematerial1 = tree.GetString("material1", "material1");
            this.swappablematerial2 = tree.GetString("material2", "material2");
            this.swappablematerial3 = tree.GetString("material3", "material3");
            this.swappablematerial4 = tree.GetString("material4", "material4");
            this.swappablematerial5 = tree.GetString("material5", "material5");

            // GENERIC
            PowerStatus = tree.GetString("blockentity-station-powerstatus_rm", EArclightFurnacePowerStatus.idle.ToString());

            EssenceProcessingTimeCurrent = tree.GetFloat("blockentity-arclightfurnace-essenceprocessingtimecurrent_rm", 0);

            EssenceProcessingTimeMax = tree.GetFloat("blockentity-arclightfurnace-essenceprocessingtimemax_rm", 0);

            CurrentLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm");

            PreviousLinkedEssenceProvider = tree.GetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm");

            EssenceProcessingItemCost = tree.GetFloat("blockentity-arclightfurnace-essenceprocessingitemcost_rm", 0);

            // ESSENCE INFUSION
            EssenceInfusionTotalTimeToCompleteRecipe = tree.GetInt("blockentity-arclightfurnace-essenceinfusion-totaltimetocompleterecipe_rm", 0);

            EssenceInfusionRequiredEssenceType = tree.GetString("blockentity-arclightfurnace-essenceinfusion-requiredessencetype_rm");

            EssenceInfusionRequiredEssenceAmount = tree.GetInt("blockentity-arclightfurnace-essenceinfusion-requiredessenceamount_rm", 0);

            EssenceInfusionOutputItemId = tree.GetString("blockentity-arclightfurnace-essenceinfusion-outputitemid_rm");

            EssenceInfusionOutputAmount = tree.GetInt("blockentity-arclightfurnace-essenceinfusion-outputamount_rm", 0);

            // REDRAW
            if (this.Api != null && this.Api.Side == EnumAppSide.Client)
            {
                // On the client, an update redraws the block, refreshes any open dialog from the
                // new values and rebuilds item meshes.
                MarkDirty(true);
                if (this.clientDialog != null)
                {
                    SetDialogValues(this.clientDialog.Attributes);
                }
                updateMeshes();
            }

        }

        /// <summary>
        /// Writes every piece of recipe and provider state, so a half-finished cycle resumes after
        /// a reload or a resync.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            // inventory
            ITreeAttribute invtree = new TreeAttribute();
            this.inventory.ToTreeAttributes(invtree);
            // Stored as a nested tree under "inventory"; OnTransformed reads and rewrites the same
            // subtree.
            tree["inventory"] = invtree;

            tree.SetString("material1", this.swappablematerial1);
            tree.SetString("material2", this.swappablematerial2);
            tree.SetString("material3", this.swappablematerial3);
            tree.SetString("material4", this.swappablematerial4);
            tree.SetString("material5", this.swappablematerial5);

            tree.SetString("blockentity-station-powerstatus_rm", PowerStatus);

            tree.SetFloat("blockentity-arclightfurnace-essenceprocessingtimecurrent_rm", EssenceProcessingTimeCurrent);

            tree.SetFloat("blockentity-arclightfurnace-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);

            tree.SetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm", CurrentLinkedEssenceProvider);

            tree.SetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm", PreviousLinkedEssenceProvider);

            tree.SetFloat("blockentity-arclightfurnace-essenceprocessingitemcost_rm", EssenceProcessingItemCost);

            // ESSENCE INFUSION
            tree.SetInt("blockentity-arclightfurnace-essenceinfusion-totaltimetocompleterecipe_rm", EssenceInfusionTotalTimeToCompleteRecipe);

            tree.SetString("blockentity-arclightfurnace-essenceinfusion-requiredessencetype_rm", EssenceInfusionRequiredEssenceType);

            tree.SetInt("blockentity-arclightfurnace-essenceinfusion-requiredessenceamount_rm", EssenceInfusionRequiredEssenceAmount);

            tree.SetString("blockentity-arclightfurnace-essenceinfusion-outputitemid_rm", EssenceInfusionOutputItemId);

            tree.SetInt("blockentity-arclightfurnace-essenceinfusion-outputamount_rm", EssenceInfusionOutputAmount);
        }

        //
        // INVENTORY
        //
        private ItemSlot OnNewSlot(int slotId, InventoryGeneric self)
        {
            // Slot 0 gets the furnace input slot type, and every other slot an ItemSlotOutput.
            if (slotId == SlotInput)
            {
                return new ItemSlotArclightFurnaceInput(self);
            }
            return new ItemSlotOutput(self);
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Clears multiblock highlights on the client, drops the inventory dialog, rebuilds item
        /// meshes and marks the chunk modified so the contents are saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            if (this.Api.Side == EnumAppSide.Client)
            {
                this.msHighlighted?.ClearHighlights(this.Api.World, player);
            }
            // Remove invDialog
            invDialog?.Dispose();
            invDialog = null;

            updateMeshes();

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Any slot change re-reads the block at Pos, pushes progress values to an open dialog on
        /// the client, rebuilds item meshes and marks the chunk for saving.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            Block = Api.World.BlockAccessor.GetBlock(Pos);

            if (this.Api is ICoreClientAPI && this.clientDialog != null)
            {
                SetDialogValues(this.clientDialog.Attributes);
            }

            updateMeshes();

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Returns 64 whatever the slot or item.
        /// </summary>
        public int getInventoryStackLimit()
        {
            return 64;
        }

        /// <summary>
        /// Returns false for a locked player and for a held resonator, basic wand or staff. Any
        /// other held item, or an empty hand, gives true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            #region Magic Unlock Locked
            //
            // Magic Unlock Locked
            //
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")
            )
            {
                // SendPlayerMessage only sends from the client, so on the server this branch just
                // returns false.
                SendPlayerMessage(byPlayer.Entity, $"msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            #endregion

            #region Ignore Spellcasting Tools
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                    && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                    && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                        || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM
                        || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                return false;
            }
            #endregion
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                return true;
            }

            if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dialog values use their own "thaumicworkbench" keys, separate from the save keys. These
        /// three are written when the dialog is created and again whenever a slot changes or an
        /// update arrives.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm", EssenceProcessingTimeCurrent);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);
            dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingitemcost_rm", EssenceProcessingItemCost);
        }

        /// <summary>
        /// The client dialog is closed and disposed before the base removal logic runs, so no
        /// window stays open on a removed block.
        /// </summary>
        public override void OnBlockRemoved()
        {
            if (this.clientDialog != null)
            {
                this.clientDialog.TryClose();
                this.clientDialog?.Dispose();
                this.clientDialog = null;
            }
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // On a close packet, the local player closes this inventory and the cached inventory
            // dialog is closed, disposed and forgotten.
            if (packetid == (int)EnumBlockContainerPacketId.CloseInventory)
            {
                (this.Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(this.Inventory);
                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }

        /// <summary>
        /// Type and material come from the placing stack when there is one; initShelf then does
        /// work only when the block is a thaumic foundry core.
        /// </summary>
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            this.type = byItemStack?.Attributes.GetString("type");
            this.material = byItemStack?.Attributes.GetString("material");
            initShelf();
        }

        /// <summary>
        /// A locked player, or one holding a resonator, proto wand or staff, is turned away first.
        /// Selection boxes below index 3 then open the output dialog. Box 3 maps to the input slot
        /// and, with an empty active hotbar slot, hands the input back to the player.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            #region Magic Unlock Locked
            //
            // Magic Unlock Locked
            //
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")
            )
            {
                SendPlayerMessage(byPlayer.Entity, $"msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            #endregion

            #region Ignore Spellcasting Tools
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                    && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                    && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                        || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                        || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                return false;
            }
            #endregion

            ItemSlot itemslot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Box index minus 3: box 3 gives 0 (SlotInput), while box 1 gives -2 and takes the
            // dialog path.
            int slotId = blockSel.SelectionBoxIndex - 3;

            if (slotId < 0)
            {
                return TryOpenOutputInventoryGui(byPlayer, blockSel);
            }

            if (slotId == this.SlotInput)
            {
                if (itemslot.Empty)
                {
                    return this.TryTake(byPlayer, blockSel);
                }
            }

            // A filled hand on the input box, or any box above 3, does nothing here.
            return false;
        }

        /// <summary>
        /// Moves one item from the given slot into the input slot, and only for selection box 3;
        /// the result is true when anything moved.
        /// </summary>
        private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int slotId = blockSel.SelectionBoxIndex - 3;

            if (slotId != this.SlotInput)
            {
                return false;
            }
            if (!this.UsableSlots.Contains(slotId))
            {
                return false;
            }
            // Each pass looks at slot slotId, so the outcome depends only on whether that one slot is
            // empty.
            for (int i = 0; i < this.Inventory.Count; i++)
            {
                if (this.Inventory[slotId].Empty)
                {
                    if (!player.Entity.RightHandItemSlot.Empty
                    && player.Entity.RightHandItemSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                    {
                        MarkDirty(true);
                    }
                    // TryPutInto is asked for at most one item and returns how many actually
                    // moved.
                    int stored = slot.TryPutInto(this.Api.World, this.Inventory[slotId], 1);

                    MarkDirty(true);

                    return stored > 0;
                }
            }
            return false;
        }

        private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int slotId = blockSel.SelectionBoxIndex - 3;
            return false;
        }

        /// <summary>
        /// Empties the whole input slot into the player's inventory and plays a place sound when
        /// the give succeeds. Any remainder is dropped as an item entity, and the recipe state is
        /// cleared since the input is gone.
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int slotId = blockSel.SelectionBoxIndex - 3;
            if (slotId != this.SlotInput)
            {
                return false;
            }
            if (!this.Inventory[slotId].Empty)
            {
                ItemStack itemStack = this.Inventory[slotId].TakeOutWhole();
                if (byPlayer.InventoryManager.TryGiveItemstack(itemStack, false))
                {
                    // Uses the block's place sound when the stack is a block that has one,
                    // otherwise the generic build sound, heard within 16 blocks.
                    this.Api.World.PlaySoundAt(itemStack.Block?.Sounds?.Place.Location ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16f, 1f);
                }
                if (itemStack.StackSize > 0)
                {
                    // Whatever StackSize remains after the give attempt is spawned half a block
                    // offset from the player's position.
                    this.Api.World.SpawnItemEntity(itemStack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5), null);
                }
                // Without this, a cycle chosen for the removed item would still be stored and
                // would act on the next input.
                ResetEssenceAndItemInfo();
                updateMeshes();

                this.MarkDirty(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens or closes the output dialog on the client, and returns false on both sides. The
        /// factory builds a synced tree seeded by SetDialogValues and keeps the dialog in
        /// clientDialog so later slot changes and updates can refresh it.
        /// </summary>
        private bool TryOpenOutputInventoryGui(IPlayer byPlayer, BlockSelection blockSel)
        {
            int slotId = blockSel.SelectionBoxIndex - 3;

            if (slotId == this.SlotInput)
            {
                return false;
            }

            if (this.Api.Side == EnumAppSide.Client)
            {
                toggleInventoryDialogClient(byPlayer, delegate
                {
                    SyncedTreeAttribute dialogTree = new SyncedTreeAttribute();
                    SetDialogValues(dialogTree);
                    this.clientDialog = new GuiDialogStationArclightFurnaceRM(this.DialogTitle, byPlayer.Entity, this, this.Inventory, this.Pos, dialogTree, this.Api as ICoreClientAPI);

                    return this.clientDialog;
                });
            }

            return false;
        }

        /// <summary>
        /// Picks one multiblock template list by the first word found in the block code, checked in
        /// the order conjuration, enchantment, invocation, alteration. A code with none of these,
        /// or an empty list, returns false. While sneaking, it finds the template with the fewest
        /// incomplete blocks and highlights it when that template is not complete.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            //
            // MULTIBLOCKSTRUCTURE
            //
            List<MultiblockStructure> msListPossible = new List<MultiblockStructure>();
            if (Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null && msPossibleListConjuration.Count > 0)
            {
                msListPossible = msPossibleListConjuration;
            }
            else if (Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null && msPossibleListEnchantment.Count > 0)
            {
                msListPossible = msPossibleListEnchantment;
            }
            else if (Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null && msPossibleListInvocation.Count > 0)
            {
                msListPossible = msPossibleListInvocation;
            }
            else if (Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null && msPossibleListAlteration.Count > 0)
            {
                msListPossible = msPossibleListAlteration;
            }
            else
            {
                return false;
            }

            bool isSneaking = byPlayer.WorldData.EntityControls.ShiftKey;

            int[] incompletionCounts = new int[msListPossible.Count];
            int[] missingCounts = new int[msListPossible.Count];

            int bestMatchIndex = 0;

            Vintagestory.API.MathTools.BlockPos baseBE = Pos;

            if (isSneaking)
            {
                for (int i = 0; i < msListPossible.Count; i++)
                {
                    int missingCount = 0;

                    // The returned count goes into missingCounts and the callback's tally into
                    // incompletionCounts; only missingCounts decides the best match.
                    int incompletionCount = msListPossible[i].InCompleteBlockCount(
                        Api.World,
                        Pos,
                        (haveBlock, wantLoc) => missingCount++
                    );

                    missingCounts[i] = incompletionCount;
                    incompletionCounts[i] = missingCount;
                }

                int minMissing = int.MaxValue;
                // Strict less-than keeps the earliest template on a tie: counts [3, 0, 5] select
                // index 1, while [2, 2] select index 0.
                for (int i = 0; i < msListPossible.Count; i++)
                {
                    if (missingCounts[i] < minMissing)
                    {
                        minMissing = missingCounts[i];
                        bestMatchIndex = i;
                    }
                }

                if (missingCounts[bestMatchIndex] > 0)
                {
                    msHighlighted = msListPossible[bestMatchIndex];
                }
            }

            // When not sneaking, bestMatchIndex stays 0 and missingCounts holds only zeros, so
            // this branch needs isSneaking to fire.
            if (isSneaking && missingCounts[bestMatchIndex] > 0)
            {
                if (this.Api.Side == EnumAppSide.Client)
                {
                    msHighlighted.HighlightIncompleteParts(this.Api.World, byPlayer, baseBE);
                }

                // Returning here leaves the highlight visible until OnGameTickHighlights clears it
                // when the player stops sneaking.
                return false;
            }

            if (this.Api.Side == EnumAppSide.Client)
            {
                this.msHighlighted?.ClearHighlights(this.Api.World, byPlayer);
            }

            // A complete structure only gives true when the player is sneaking with an empty
            // active hotbar slot.
            if (!isSneaking)
            {
                return false;
            }

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (slot.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rewrites wildcard matches among the structure's block codes. Matches are collected first
        /// and renamed afterwards, because changing a dictionary's keys while enumerating it
        /// throws.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> toReplace = new Dictionary<AssetLocation, AssetLocation>();
            foreach (var val in ms.BlockNumbers)
            {
                AssetLocation newLoc = WildcardUtil.WildCardReplace(val.Key, search, replace);
                // WildCardReplace gives null for codes that do not match, and those keep their
                // key.
                if (newLoc != null) toReplace.Add(val.Key, newLoc);
            }

            foreach (var val in toReplace)
            {
                ChangeKeyInDict(ms.BlockNumbers, val.Key, val.Value);
            }
        }

        /// <summary>
        /// Moves a value from oldKey to newKey, and returns false without changing anything when
        /// oldKey is absent. An existing entry under newKey is overwritten: {a:1, b:2} with a→b
        /// becomes {b:1}.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (!dict.Remove(oldKey, out value)) return false;

            dict[newKey] = value;
            return true;
        }

        //
        // GRIMOIRE STORAGE
        //
        protected Dictionary<string, MeshData> MeshCache => global::Vintagestory.API.Util.ObjectCacheUtil.GetOrCreate<Dictionary<string, MeshData>>(this.Api, "meshesDisplay-" + this.ClassCode, () => new Dictionary<string, MeshData>());

        /// <summary>
        /// Looks up an item mesh in the shared cache named "meshesDisplay-" plus ClassCode and
        /// returns null when it is absent; getOrCreateMesh fills that cache.
        /// </summary>
        protected MeshData getMesh(ItemSlot slot)
        {
            string meshCacheKey = this.getMeshCacheKey(slot);
            MeshData result;
            this.MeshCache.TryGetValue(meshCacheKey, out result);
            return result;
        }

        /// <summary>
        /// Returns the furnace body mesh, cached per combination of the five material names in a
        /// cache shared by all furnaces. Returns null when the block at Pos is not a
        /// BlockStationArclightFurnaceRM.
        /// </summary>
        private MeshData getMesh(ITesselatorAPI tesselator)
        {
            Dictionary<string, MeshData> orCreate = global::Vintagestory.API.Util.ObjectCacheUtil.GetOrCreate<Dictionary<string, MeshData>>(this.Api, "blockArclightFurnaceBlockMeshes", () => new Dictionary<string, MeshData>());
            MeshData result = null;

            BlockStationArclightFurnaceRM block = this.Api.World.BlockAccessor.GetBlock(this.Pos) as BlockStationArclightFurnaceRM;

            if (block == null)
            {
                return null;
            }

            // The key is the five names joined by "-", e.g.
            // "obelisk-material1-obelisk-material2-obelisk-material3-obelisk-material4-obelisk-material5".
            if (orCreate.TryGetValue(this.swappablematerial1 + "-" + this.swappablematerial2 + "-" + this.swappablematerial3 + "-" + this.swappablematerial4 + "-" + this.swappablematerial5, out result))
            {
                return result;
            }
            else
            {
                // The first use of a combination generates the mesh and stores it; later calls for
                // any furnace with the same materials reuse it.
                return orCreate[this.swappablematerial1 + "-" + this.swappablematerial2 + "-" + this.swappablematerial3 + "-" + this.swappablematerial4 + "-" + this.swappablematerial5] = block.GenMesh(this.Api as ICoreClientAPI, this.swappablematerial1, this.swappablematerial2, this.swappablematerial3, this.swappablematerial4, this.swappablematerial5, null, tesselator);
            }
        }

        /// <summary>
        /// A collectible that offers IContainedMeshSource chooses its own key, which can depend on
        /// the stack. Otherwise the collectible code is the key, so all stacks of one code share a
        /// mesh. The slot must hold a stack.
        /// </summary>
        protected virtual string getMeshCacheKey(ItemSlot slot)
        {
            CollectibleObject collectible = slot.Itemstack.Collectible;
            IContainedMeshSource collectibleInterface = collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (collectibleInterface != null)
            {
                return collectibleInterface.GetMeshCacheKey(slot);
            }
            return collectible.Code.ToString();
        }

        /// <summary>
        /// Tries, in order, the cached mesh, the collectible's own mesh source, and then the
        /// default block mesh or a freshly tesselated item. It then applies the collectible's
        /// transform attribute and a flat-item adjustment, and caches the result under
        /// getMeshCacheKey.
        /// </summary>
        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            MeshData mesh = getMesh(slot);

            if (mesh != null)
            {
                return mesh;
            }

            ItemStack itemStackInSlot = slot.Itemstack;

            CollectibleObject collectible = itemStackInSlot.Collectible;
            IContainedMeshSource meshSource = collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (meshSource != null)
            {
                mesh = meshSource.GenMesh(slot, (ITextureAtlasAPI)capi.BlockTextureAtlas, Pos);
            }

            if (mesh == null)
            {
                ICoreClientAPI clientApi = Api as ICoreClientAPI;
                if (itemStackInSlot.Class == EnumItemClass.Block)
                {
                    // Cloned so the transforms below change a copy, not the mesh returned by
                    // GetDefaultBlockMesh.
                    mesh = clientApi.TesselatorManager.GetDefaultBlockMesh(itemStackInSlot.Block).Clone();
                }
                else
                {
                    // These two fields must be set before TesselateItem, because the tesselator
                    // calls back into this object's texture indexer, which reads them.
                    nowTesselatingObj = itemStackInSlot.Collectible;
                    nowTesselatingShape = null;
                    if (itemStackInSlot.Item.Shape?.Base != null)
                    {
                        nowTesselatingShape = clientApi.TesselatorManager.GetCachedShape(itemStackInSlot.Item.Shape.Base);
                    }
                    clientApi.Tesselator.TesselateItem(itemStackInSlot.Item, out mesh, this);
                    mesh.RenderPassesAndExtraBits.Fill((short)2);
                }
            }

            // A transform under AttributeTransformCode wins. When that code is "onshelfTransform"
            // and the item lacks it, "onDisplayTransform" is used instead; otherwise no transform
            // is applied.
            if (itemStackInSlot.Collectible.Attributes != null && itemStackInSlot.Collectible.Attributes[this.AttributeTransformCode].Exists)
            {
                ModelTransform modelTransform = itemStackInSlot.Collectible.Attributes?[this.AttributeTransformCode].AsObject<ModelTransform>(null);
                modelTransform.EnsureDefaultValues();
                mesh.ModelTransform(modelTransform);
            }
            else if (AttributeTransformCode == "onshelfTransform")
            {
                //fallback for shelves without onshelfTransform
                if (itemStackInSlot.Collectible.Attributes?["onDisplayTransform"].Exists == true)
                {
                    ModelTransform modelTransform = itemStackInSlot.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
                    modelTransform.EnsureDefaultValues();
                    mesh.ModelTransform(modelTransform);
                }
            }

            // Items without a shape, or with a voxelized texture, are turned 1.5707964 rad (90
            // degrees) about X around the centre, scaled to 0.33 around the centre and lowered by
            // 0.46875 blocks.
            if (itemStackInSlot.Class == EnumItemClass.Item && (itemStackInSlot.Item.Shape == null || itemStackInSlot.Item.Shape.VoxelizeTexture))
            {
                mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 1.5707964f, 0f, 0f);
                mesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.33f, 0.33f, 0.33f);
                mesh.Translate(0f, -0.46875f, 0f);
            }


            // Stored under the same key that getMesh reads, so the next lookup returns this mesh
            // directly.
            string key = this.getMeshCacheKey(slot);
            this.MeshCache[key] = mesh;
            return mesh;
        }

        /// <summary>
        /// Looks the texture up in the block atlas and inserts it when missing. If the insert
        /// fails, a warning names the block and item and the atlas's unknown texture is returned.
        /// </summary>
        protected TextureAtlasPosition getOrCreateTexPos(AssetLocation texturePath)
        {
            TextureAtlasPosition texpos = capi.BlockTextureAtlas[texturePath];
            if (texpos == null && !capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out _, out texpos, null, 0f))
            {
                capi.World.Logger.Warning("For render in block " + Block.Code + ", item {0} defined texture {1}, no such texture found.", nowTesselatingObj.Code, texturePath);
                return capi.BlockTextureAtlas.UnknownTexturePosition;
            }

            return texpos;
        }

        /// <summary>
        /// Builds four matrices, for slots 0 to 3. Each item is centred at x = z = 0.5, raised by
        /// heightOffset plus y, turned 45 degrees about Y and scaled about the centre. An item sits
        /// at 0.67 + 0.063125 = 0.733125; a block sits at 0.675 + 0.063125 = 0.738125 at scale
        /// 0.33.
        /// </summary>
        protected virtual float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[4][];
            for (int index = 0; index < 4; index++)
            {
                float x = index % 2 == 0 ? 5 / 16f : 11 / 16f;
                float y = 0.063125f;
                float z = index > 1 ? 11 / 16f : 5 / 16f;

                int randomRotX = GameMath.MurmurHash3Mod(Pos.X, Pos.Y + index * 50, Pos.Z, 30) - 15;

                if (this.Inventory[index]?.Itemstack?.Collectible?.Attributes?["randomizeInDisplayCase"].AsBool(true) == false)
                {
                    randomRotX = 0;
                }

                x = 0.5f;
                z = 0.5f;

                Vec3f scale = new Vec3f(1f, 1f, 1f);
                float heightOffset = 0.67f;
                int rotDeg = 0;

                rotDeg = 45;

                // Blocks are shrunk to a third in every axis and sit slightly higher than items.
                if (this.Inventory[index].Itemstack?.Class == EnumItemClass.Block)
                {
                    scale = new Vec3f(0.33f, 0.33f, 0.33f);
                    heightOffset = 0.675f;
                    rotDeg = 45;
                }

                // Applied to a vertex from the last step back: shift by -0.5 in X and Z, scale,
                // turn, then move into place. Scaling and turning therefore happen about the
                // block's vertical centre line.
                tfMatrices[index] = new Matrixf()
                    .Translate(0.5f, 0f + heightOffset, 0.5f)
                    .Translate(x - 0.5f, y, z - 0.5f)
                    .RotateYDeg(rotDeg)
                    .Scale(scale.X, scale.Y, scale.Z)
                    .Translate(-0.5f, -0f, -0.5f)
                    .Values;
            }

            return tfMatrices;
        }

        /// <summary>
        /// On a schematic rotation, reads the saved inventory tree and writes it back. The input
        /// slot sits at the centre of the opening, so the slots keep their places under any
        /// rotation.
        /// </summary>
        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            ITreeAttribute invtree = tree.GetTreeAttribute("inventory");
            this.inventory.FromTreeAttributes(invtree);

            // No slot is reordered: every slot is drawn at the centre (see
            // genTransformationMatrices). The slots are written back unchanged into the same
            // "inventory" subtree that was read, so the rotated schematic keeps them.
            this.inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
        }

        /// <summary>
        /// Runs only on the client once Api is set: rebuilds item meshes and requests a redraw.
        /// </summary>
        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            if (worldForResolving.Side == EnumAppSide.Client && this.Api != null)
            {
                updateMeshes();
                this.MarkDirty(true);
            }
        }

        /// <summary>
        /// Client only; builds or reuses the mesh for a slot whose stack has a collectible code.
        /// </summary>
        protected virtual void updateMesh(int index)
        {
            if (Api == null || Api.Side == EnumAppSide.Server)
            {
                return;
            }

            if (this.Inventory[index].Itemstack != null && ((this.Inventory[index].Itemstack.Collectible != null) ? this.Inventory[index].Itemstack.Collectible.Code : null) != null)
            {
                getOrCreateMesh(this.Inventory[index], index);
            }
        }

        /// <summary>
        /// Client only. Walks every slot up to DisplayedItems, then rebuilds the four transforms;
        /// an inventory with no slots returns early.
        /// </summary>
        public virtual void updateMeshes()
        {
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


            tfMatrices = genTransformationMatrices();
        }

        /// <summary>
        /// Rotating the block by 90 degrees subtracts 90 × DEG2RAD ≈ 1.5708 from the stored angle,
        /// and the result is written back to the tree.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            this.MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            this.MeshAngleRad -= (float)degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", this.MeshAngleRad);
        }

        /// <summary>
        /// Adds the input slot's item mesh with transform 0, then the body mesh. Returning true
        /// tells the game to skip the block's default mesh, so the body comes only from getMesh.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            MeshData meshOutside = getMesh(tessThreadTesselator);

            // The loop covers slot 0 only, the input slot.
            for (int i = 0; i < 1; i++)
            {
                ItemSlot itemSlot = this.Inventory[i];
                if (!itemSlot.Empty && this.tfMatrices != null)
                {
                    mesher.AddMeshData(this.getMesh(itemSlot), this.tfMatrices[i]);
                }
            }

            if (meshOutside != null)
            {
                mesher.AddMeshData(meshOutside, 1);
            }

            return true;
        }

        //
        // ARCLIGHT FURNACE LOGIC
        //
        private void OnGameTick500(float dt)
        {
            // Runs every 500 ms. It first resolves which essence kind the linked position
            // supplies: an obelisk is neutral, a celestial prism light and a devouring void dark.
            // An essence nexus takes its kind from the lacrima item it holds. It then picks the
            // matching body materials.
            if (ConnectedEssenceProviderPos != null)
            {
                // The provider position is rebuilt in this block's dimension before each block
                // lookup.
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension)) is BlockStationObeliskRM)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                    }
                }
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension)) is BlockStationCelestialPrismRM)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                    }
                }
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension)) is BlockStationDevouringVoidRM)
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                    }
                }
                if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension)) is BlockStationEssenceNexusRM)
                {
                    BlockEntityStationEssenceNexusRM beEssenceNexusRM = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                    if (beEssenceNexusRM != null)
                    {
                        ItemSlot slot0 = beEssenceNexusRM.inventory[beEssenceNexusRM.SlotEssenceLacrimaInput];
                        if (!slot0.Empty)
                        {
                            ItemStack stack = slot0.Itemstack;
                            CollectibleObject collectible = stack.Collectible;
                            AssetLocation location = collectible.Code;
                            string path = location.Path;

                            // Checks run neutral, light, dark, so a path containing more than one
                            // of these words ends on the last match; a path with both "neutral"
                            // and "dark" gives dark.
                            if (path.Contains(ELinkedEssenceProvider.neutral.ToString()))
                            {
                                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                                {
                                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                                }
                            }

                            if (path.Contains(ELinkedEssenceProvider.light.ToString()))
                            {
                                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                                {
                                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                                }
                            }

                            if (path.Contains(ELinkedEssenceProvider.dark.ToString()))
                            {
                                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                                {
                                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                                }
                            }
                            // Available essence is taken from the lacrima stack only when it is
                            // positive; a stack holding 0 leaves the previous value in place.
                            if (beEssenceNexusRM.GetStoredEssenceOnItemLacrima(stack) > 0) { EssenceProviderAvailableEssenceAmount = beEssenceNexusRM.GetStoredEssenceOnItemLacrima(stack); }
                        }
                        else
                        {
                            // An empty lacrima slot, or a missing nexus entity, counts as no
                            // usable provider: kind none and available essence 0.
                            if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                            {
                                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                            }
                            if (EssenceProviderAvailableEssenceAmount > 0) { EssenceProviderAvailableEssenceAmount = 0; }
                        }
                    }
                    else
                    {
                        if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                        }
                        if (EssenceProviderAvailableEssenceAmount > 0) { EssenceProviderAvailableEssenceAmount = 0; }
                    }
                }
            }
            else
            {
                // When unlinked, the available amount is cleared only on the tick where the kind
                // switches to none.
                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                {
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                    if (EssenceProviderAvailableEssenceAmount > 0) { EssenceProviderAvailableEssenceAmount = 0; }
                }
            }

            //
            // TEXTURES
            //
            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
            {
                // Only material1 is tested, and all five are switched together, so the set never
                // mixes two providers. The dirty mark after it is sent on every tick while this
                // kind holds, carrying the names that key the body mesh cache.
                if (!this.swappablematerial1.Equals("obelisk-material1"))
                {
                    this.swappablematerial1 = "obelisk-material1";
                    this.swappablematerial2 = "obelisk-material2";
                    this.swappablematerial3 = "obelisk-material3";
                    this.swappablematerial4 = "obelisk-material4";
                    this.swappablematerial5 = "obelisk-material5";
                }

                MarkDirty(true);
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
            {
                if (!this.swappablematerial1.Equals("celestialprism-material1"))
                {
                    this.swappablematerial1 = "celestialprism-material1";
                    this.swappablematerial2 = "celestialprism-material2";
                    this.swappablematerial3 = "celestialprism-material3";
                    this.swappablematerial4 = "celestialprism-material4";
                    this.swappablematerial5 = "celestialprism-material5";
                }

                MarkDirty(true);
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
            {
                if (!this.swappablematerial1.Equals("devouringvoid-material1"))
                {
                    this.swappablematerial1 = "devouringvoid-material1";
                    this.swappablematerial2 = "devouringvoid-material2";
                    this.swappablematerial3 = "devouringvoid-material3";
                    this.swappablematerial4 = "devouringvoid-material4";
                    this.swappablematerial5 = "devouringvoid-material5";
                }

                MarkDirty(true);
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
            {
                // With no provider, the base material names come back, matching the defaults used
                // on load.
                if (!this.swappablematerial1.Equals("material1"))
                {
                    this.swappablematerial1 = "material1";
                    this.swappablematerial2 = "material2";
                    this.swappablematerial3 = "material3";
                    this.swappablematerial4 = "material4";
                    this.swappablematerial5 = "material5";
                }

                MarkDirty(true);
            }
        }

        /// <summary>
        /// Drives a cycle from the linked provider. No link clears the recipe state, and kind none
        /// waits. A changed kind clears state and waits one tick, and an empty input goes idle.
        /// Otherwise a grimoire is repaired, and any other input is matched to a recipe once and
        /// then processed tick by tick.
        /// </summary>
        private void OnGameTickEssenceProcessing(float dt)
        {
            if (ConnectedEssenceProviderPos == null)
            {
                ResetEssenceAndItemInfo();
                return;
            }
            else
            {
                if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString())) { return; }

                // This branch does no processing in the same tick; work resumes on the next one.
                if (PreviousLinkedEssenceProvider != CurrentLinkedEssenceProvider)
                {
                    ResetEssenceAndItemInfo();
                    PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;
                }
                else if (Inventory[SlotInput].Empty)
                {
                    // Resets only on the change to idle, so an empty furnace does not clear its
                    // state every tick.
                    if (!PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
                    {
                        PowerStatus = EArclightFurnacePowerStatus.idle.ToString();
                        ResetEssenceAndItemInfo();
                    }
                }
                else
                {
                    ItemSlot slot = Inventory[SlotInput];
                    ItemStack stack = slot.Itemstack;

                    // A position holds at most one block entity, so at most one of these four is
                    // non-null.
                    BlockEntityStationObeliskRM obeliskBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                    BlockEntityStationCelestialPrismRM celestialPrismBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                    BlockEntityStationDevouringVoidRM devouringVoidBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                    BlockEntityStationEssenceNexusRM essenceNexusBE = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;

                    //
                    // ESSENCE INFUSION
                    //
                    if (stack.Class.Equals(EnumItemClass.Item) && stack.Item is ItemGrimoireRM)
                    {
                        // Repair path: a missing collectible, code or path stops the tick, and a
                        // grimoire at or above max durability is left alone.
                        ItemSlot slot4 = Inventory[SlotInput];
                        ItemStack stack4 = slot4.Itemstack;

                        if (stack4.Collectible == null) { return; }

                        CollectibleObject collectible4 = stack4.Collectible;

                        if (collectible4.Code == null) { return; }

                        AssetLocation location4 = collectible4.Code;

                        if (location4.Path == null) { return; }

                        string path = location4.Path;

                        int durability = stack4.Collectible.GetRemainingDurability(stack4);
                        int maxDurability = stack4.Collectible.GetMaxDurability(stack4);

                        if (durability >= maxDurability) { return; }

                        // Repair setup runs only when no cycle is active. The spell dictionary is
                        // keyed by the second hyphen-separated part of the grimoire code
                        // (FirstCodePart(1)) and supplies its essence type and tier.
                        if (EssenceInfusionTotalTimeToCompleteRecipe == 0)
                        {
                            string cgrimoireElement = DravoLor.FullSpellDictionary[stack4.Collectible.FirstCodePart(1)].EssenceType;

                            int cgrimoireTier = DravoLor.FullSpellDictionary[stack4.Collectible.FirstCodePart(1)].Tier;

                            // A provider whose kind differs from the grimoire's element stops
                            // setup before anything is stored, so the check repeats every tick
                            // until a matching provider is linked.
                            if (obeliskBE != null)
                            {
                                if (!cgrimoireElement.Equals(ESpellEssenceType.neutral.ToString())) { return; }

                                EssenceProviderAvailableEssenceAmount = obeliskBE.StoredEssenceCurrent;
                            }

                            if (celestialPrismBE != null)
                            {
                                if (!cgrimoireElement.Equals(ESpellEssenceType.light.ToString())) { return; }

                                EssenceProviderAvailableEssenceAmount = celestialPrismBE.StoredEssenceCurrent;
                            }

                            if (devouringVoidBE != null)
                            {
                                if (!cgrimoireElement.Equals(ESpellEssenceType.dark.ToString())) { return; }

                                EssenceProviderAvailableEssenceAmount = devouringVoidBE.StoredEssenceCurrent;
                            }

                            if (essenceNexusBE != null)
                            {
                                ItemSlot slot0 = essenceNexusBE.inventory[essenceNexusBE.SlotEssenceLacrimaInput];
                                if (slot0.Empty) { return; }
                                ItemStack stack0 = slot0.Itemstack;
                                if (stack0.Collectible == null || stack0.Collectible.Code == null || stack0.Collectible.Code.Path == null) { return; }

                                // For a nexus, the lacrima path decides the kind; a path
                                // containing none of the three words passes all three checks.
                                if (stack0.Collectible.Code.Path.Contains(ESpellEssenceType.neutral.ToString()) && !cgrimoireElement.Equals(ESpellEssenceType.neutral.ToString())) { return; }
                                if (stack0.Collectible.Code.Path.Contains(ESpellEssenceType.light.ToString()) && !cgrimoireElement.Equals(ESpellEssenceType.light.ToString())) { return; }
                                if (stack0.Collectible.Code.Path.Contains(ESpellEssenceType.dark.ToString()) && !cgrimoireElement.Equals(ESpellEssenceType.dark.ToString())) { return; }

                                EssenceProviderAvailableEssenceAmount = essenceNexusBE.StoredEssenceCurrent;
                            }


                            // Cost by tier: 1 → 5, 2 → 10, 3 → 15, any other tier 1. Every repair
                            // cycle takes 10 s.
                            int essenceCalculationRequired = 1;
                            if (cgrimoireTier.Equals(1)) { essenceCalculationRequired = 5; }
                            if (cgrimoireTier.Equals(2)) { essenceCalculationRequired = 10; }
                            if (cgrimoireTier.Equals(3)) { essenceCalculationRequired = 15; }

                            int timeCalculationRequired = 10;
                            EssenceInfusionTotalTimeToCompleteRecipe = timeCalculationRequired;

                            EssenceInfusionRequiredEssenceAmount = essenceCalculationRequired;

                            // Set to the grimoire's own id, so the hover text names it as the
                            // output.
                            EssenceInfusionOutputItemId = location4.Domain + ":" + location4.Path;
                            EssenceInfusionOutputAmount = 1;
                            EssenceProcessingTimeCurrent = 0;
                            EssenceProcessingTimeMax = 0;
                            EssenceProcessingItemCost = 0;

                            // The required essence type mirrors the grimoire's element and is what
                            // IsConnectedProviderCorrectEssenceType checks at completion.
                            if (cgrimoireElement.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
                            }
                            if (cgrimoireElement.Equals(ESpellEssenceType.light.ToString()))
                            {
                                EssenceInfusionRequiredEssenceType = EEssenceAttunement.light.ToString();
                            }
                            if (cgrimoireElement.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
                            }

                            MarkDirty(true);
                        }

                        // Progress compares the available amount read at setup with the cost;
                        // while it covers the cost, dt is added each tick.
                        if (EssenceProviderAvailableEssenceAmount >= EssenceInfusionRequiredEssenceAmount)
                        {
                            EssenceProcessingTimeCurrent += dt;

                            if (EssenceProcessingTimeCurrent >= EssenceInfusionTotalTimeToCompleteRecipe)
                            {
                                // Completion runs only on the server: type check, essence charge,
                                // durability gain, then a reset that sets the total back to 0 so
                                // the next tick starts another cycle. A grimoire at 40/100 gaining
                                // 1 per 10 s cycle needs 60 cycles, about 600 s.
                                if (this.Api.World.Side.IsServer())
                                {
                                    if (!IsConnectedProviderCorrectEssenceType())
                                    {
                                        // A provider of the wrong kind restarts the timer without
                                        // charging essence.
                                        EssenceProcessingTimeCurrent = 0;
                                        MarkDirty(true);
                                        return;
                                    }

                                    if (!TryConsumeEssenceFromConnectedProvider(EssenceInfusionRequiredEssenceAmount))
                                    {
                                        // When the charge fails, the timer stays at or past the
                                        // total, so the next tick tries to complete again.
                                        return;
                                    }

                                    IncreaseGrimoireDurability();
                                    EssenceProcessingTimeCurrent = 0;
                                    ResetEssenceAndItemInfo();

                                    MarkDirty(true);
                                }

                                // Runs on both sides once the time is reached, so the client
                                // redraws too.
                                updateMeshes();
                            }
                        }
                    }

                    //
                    // ARCLIGHT FURNACE RECIPES
                    //
                    else
                    {
                        // Recipe selection runs only when no cycle is active. The input code path
                        // loses its hyphens and is compared against EArclightFurnaceRecipes names
                        // in the block for the current provider kind. For example, "stone-granite"
                        // becomes "stonegranite", which maps to enchantedstone under a neutral
                        // provider.
                        if (EssenceInfusionTotalTimeToCompleteRecipe == 0)
                        {
                            string recipeAdjusted = Regex.Replace(stack.Collectible.Code.Path, @"-", "");
                            string recipe = EArclightFurnaceRecipes.none.ToString();

                            // Checks in each block run top to bottom, and a later match overwrites
                            // an earlier one; only the block for the current kind applies.
                            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                            {
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneandesite.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonechalk.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonechert.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneconglomerate.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonelimestone.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneclaystone.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonegranite.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonesandstone.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneshale.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonebasalt.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneperidotite.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonephyllite.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stoneslate.ToString())
                                    || recipeAdjusted.Equals(EArclightFurnaceRecipes.stonebauxite.ToString())
                                )
                                {
                                    recipe = EArclightFurnaceRecipes.enchantedstone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                                {
                                    // Rustic compound gives tier 1 essence ash; the light and dark
                                    // blocks map it to their own kind the same way.
                                    recipe = EArclightFurnaceRecipes.essenceashtier1neutral.ToString();
                                }

                                // Both the lit and the extinct basic torch give the mana torch of
                                // this kind.
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString())
                                    || recipeAdjusted.Equals("torchbasicextinctup")
                                )
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchneutrallitup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                                {
                                    // Runic scrolls of each tier become empty spell ciphers of the
                                    // same tier and the provider's kind.
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier1neutralnone.ToString();
                                }

                                // Any path containing both "magicstationancient" and "inert" maps
                                // to a normal artifact core.
                                if (recipeAdjusted.Contains("magicstationancient")
                                    && recipeAdjusted.Contains("inert")
                                )
                                {
                                    recipe = EArclightFurnaceRecipes.artifactcorenormal.ToString();
                                }

                                //
                                // MAGIC TALLOW WAX
                                //
                                if (recipeAdjusted.Equals("beeswax")
                                    || recipeAdjusted.Equals("fatrendered")
                                )
                                {
                                    // Beeswax or rendered fat both give magic tallow wax, and only
                                    // under a neutral provider.
                                    recipe = EArclightFurnaceRecipes.magictallowwax.ToString();
                                }

                                //
                                // Xegonite
                                //
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.enchantedstone.ToString())
                                )
                                {
                                    // An input whose path reduces to "enchantedstone" becomes
                                    // xegonite here, astralith under light and netherite under
                                    // dark.
                                    recipe = EArclightFurnaceRecipes.xegonite.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                                {
                                    // A rift charge becomes an essence core of the provider's
                                    // kind.
                                    recipe = EArclightFurnaceRecipes.essencecoreneutral.ToString();
                                }


                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier2neutralnone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                                {
                                    // An inert essence lacrima becomes the lacrima tool of the
                                    // provider's kind.
                                    recipe = EArclightFurnaceRecipes.toolessencelacrimaneutral.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummaxmana.ToString()))
                                {
                                    // Eldrathium armor pieces map to a recipe of the same name;
                                    // that recipe entry decides the output.
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier1eldrathiumrunspeed.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummaxmana.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier1eldrathiumrunspeed.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummaxmana.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier1eldrathiumrunspeed.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchneutrallanternup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier3neutralnone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.attunementcorebasicevocation.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.attunementcorebasicevocation.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummaxmana.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorarmtier2eldrathiumrunspeed.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummaxmana.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armorwaisttier2eldrathiumrunspeed.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummaxmana.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiummaxmana.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummanaregen.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiummanaregen.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummanacost.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiummanacost.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumcasttime.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiumcasttime.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumduration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiumduration.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumdamage.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiumdamage.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumstats.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiumstats.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumrunspeed.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.armornecktier2eldrathiumrunspeed.ToString();
                                }
                            }
                            //
                            // LIGHT
                            //
                            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                            {
                                // Light provider: its own scroll, torch, essence ash, core and
                                // lacrima outputs, plus the alteration core and a light
                                // conjuration core.
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier1lightnone.ToString();
                                }

                                //
                                // Astralith
                                //
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.enchantedstone.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.astralith.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.essenceashtier1light.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString())
                                    || recipeAdjusted.Equals("torchbasicextinctup")
                                )
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchlightlitup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.essencecorelight.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier2lightnone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.toolessencelacrimalight.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchlightlanternup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier3lightnone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.attunementcorebasicalteration.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.attunementcorebasicalteration.ToString();
                                }

                                if (recipeAdjusted.Equals("attunementcorebasicconjuration"))
                                {
                                    recipe = EArclightFurnaceRecipes.attunementcorebasicconjurationlight.ToString();
                                }
                            }
                            //
                            // DARK
                            //
                            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                            {
                                // Dark provider: the same pattern with dark outputs, plus the
                                // incantation core and a dark conjuration core.
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier1darknone.ToString();
                                }

                                //
                                // Netherite
                                //
                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.enchantedstone.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.netherite.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.essenceashtier1dark.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString())
                                    || recipeAdjusted.Equals("torchbasicextinctup")
                                )
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchdarklitup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.essencecoredark.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier2darknone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.toolessencelacrimadark.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.manatorchdarklanternup.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.spellcipheremptytier3darknone.ToString();
                                }

                                if (recipeAdjusted.Equals(EArclightFurnaceRecipes.attunementcorebasicincantation.ToString()))
                                {
                                    recipe = EArclightFurnaceRecipes.attunementcorebasicincantation.ToString();
                                }

                                if (recipeAdjusted.Equals("attunementcorebasicconjuration"))
                                {
                                    recipe = EArclightFurnaceRecipes.attunementcorebasicconjurationdark.ToString();
                                }
                            }

                            // No match leaves the total time at 0, so the input is checked again
                            // on every tick and nothing else happens to it.
                            if (recipe.Equals(EArclightFurnaceRecipes.none.ToString()))
                            {
                                return;
                            }

                            string rrecipe = Regex.Replace(recipe, @"-", "");
                            // The recipe dictionary is keyed by names without hyphens; a mapped
                            // name with no entry is logged on every tick that looks it up.
                            if (!DravoLor.ArclightFurnaceRecipes.TryGetValue(rrecipe, out ArclightFurnaceRecipes arclightFurnaceRecipe))
                            {
                                RMReferences.Logger($"No recipe found for '{rrecipe}'");
                            }
                            else
                            {
                                string name = arclightFurnaceRecipe.Id;
                                // Passes the entry's Id, which
                                // RunArclightFurnaceStartItemBlockCreationProcess uses to index
                                // the same dictionary, so each entry's Id must equal its key.
                                RunArclightFurnaceStartItemBlockCreationProcess(name);
                                updateMeshes();
                            }
                        }
                        else
                        {
                            //
                            // Process Recipes
                            //
                            AssetLocation outputId = new AssetLocation(EssenceInfusionOutputItemId);
                            // Processing resolves the output item first and then as a block. A
                            // full output area resets the elapsed time and waits; otherwise the
                            // provider amount is refreshed and time advances while it covers the
                            // cost.
                            Item item = Api.World.GetItem(outputId);
                            Block block = Api.World.GetBlock(outputId);

                            ItemStack outputStack = null;

                            if (item != null)
                            {
                                outputStack = new ItemStack(item, 1);
                            }
                            else if (block != null)
                            {
                                outputStack = new ItemStack(block, 1);
                            }
                            else
                            {
                                RMReferences.Logger($"Could not resolve item or block for: {(string)outputId}");
                                return;
                            }

                            // The time is reset rather than kept, so a cycle blocked by full
                            // output starts over from zero once space frees up.
                            if (!CanOutputItem(outputStack.Collectible, EssenceInfusionOutputAmount))
                            {
                                if (EssenceProcessingTimeCurrent > 0)
                                {
                                    EssenceProcessingTimeCurrent = 0;
                                }
                                return;
                            }

                            // Refreshed every tick here, so a provider drained elsewhere stops
                            // progress on the next tick.
                            EssenceProviderAvailableEssenceAmount = GetConnectedProviderAvailableEssence();
                            if (EssenceProviderAvailableEssenceAmount >= EssenceInfusionRequiredEssenceAmount)
                            {
                                EssenceProcessingTimeCurrent += dt;
                                MarkDirty(true);
                                // Called on every tick while essence suffices; it only completes a
                                // cycle once the floored time reaches the recipe time.
                                ConsumeEssenceAndItemInputToProcessOutput(dt, false, EssenceInfusionOutputAmount, EssenceInfusionTotalTimeToCompleteRecipe, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Client only: removes the multiblock highlight as soon as the player stops sneaking.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (this.Api.World.Side.IsClient())
            {
                IPlayer player = this.capi.World.Player;
                bool isSneaking = player.WorldData.EntityControls.ShiftKey;
                MultiblockStructure ms = this.msHighlighted;
                if (!isSneaking && ms != null)
                {
                    ms.ClearHighlights(this.Api.World, player);
                }
            }
        }
        /// <summary>
        /// Sends only from the client side of the entity's world; on the server nothing is sent.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        /// <summary>
        /// Copies the five recipe values into the furnace state; recipeIn must be a key of
        /// DravoLor.ArclightFurnaceRecipes. A non-zero time marks the recipe as chosen, while
        /// an entry with time 0 leaves the furnace selecting again on the next tick.
        /// </summary>
        public void RunArclightFurnaceStartItemBlockCreationProcess(string recipeIn)
        {
            ArclightFurnaceRecipes recipe = DravoLor.ArclightFurnaceRecipes[recipeIn];
            EssenceInfusionTotalTimeToCompleteRecipe = recipe.EssenceInfusionTotalTimeToCompleteRecipe;
            EssenceInfusionRequiredEssenceType = recipe.EssenceInfusionRequiredEssenceType;
            EssenceInfusionRequiredEssenceAmount = recipe.EssenceInfusionRequiredEssenceAmount;
            EssenceInfusionOutputItemId = recipe.EssenceInfusionOutputItemId;
            EssenceInfusionOutputAmount = recipe.EssenceInfusionOutputAmount;

            this.MarkDirty(true);
        }

        /// <summary>
        /// True only when the block entity at the link supplies the required essence: obelisk
        /// neutral, prism light, void dark, or a nexus whose lacrima path contains the matching
        /// word. No API, no link, an empty required type or any other block entity gives false.
        /// </summary>
        private bool IsConnectedProviderCorrectEssenceType()
        {
            if (Api == null || ConnectedEssenceProviderPos == null || string.IsNullOrEmpty(EssenceInfusionRequiredEssenceType))
            {
                return false;
            }

            BlockEntity be = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos);

            if (be is BlockEntityStationObeliskRM)
            {
                return EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.neutral.ToString());
            }

            if (be is BlockEntityStationCelestialPrismRM)
            {
                return EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.light.ToString());
            }

            if (be is BlockEntityStationDevouringVoidRM)
            {
                return EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.dark.ToString());
            }

            if (be is BlockEntityStationEssenceNexusRM beEssenceNexus)
            {
                ItemSlot slot = beEssenceNexus.inventory[beEssenceNexus.SlotEssenceLacrimaInput];

                if (slot.Empty || slot.Itemstack == null || slot.Itemstack.Collectible == null || slot.Itemstack.Collectible.Code == null || slot.Itemstack.Collectible.Code.Path == null)
                {
                    return false;
                }

                string essenceType = slot.Itemstack.Collectible.Code.Path;

                if (EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.neutral.ToString()))
                {
                    return essenceType.Contains(ESpellEssenceType.neutral.ToString());
                }

                if (EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.light.ToString()))
                {
                    return essenceType.Contains(ESpellEssenceType.light.ToString());
                }

                if (EssenceInfusionRequiredEssenceType.Equals(EEssenceAttunement.dark.ToString()))
                {
                    return essenceType.Contains(ESpellEssenceType.dark.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Completes one cycle on the server. The floored time must reach the total, the output
        /// must fit, the provider must be the right kind and the essence charge must succeed. Only
        /// then is the output added, one input item removed, a fragment rolled and the recipe state
        /// cleared.
        /// </summary>
        private void ConsumeEssenceAndItemInputToProcessOutput(float dt, bool cantstackIn, int amountIn, float essencecostIn, bool isblockIn)
        {
            if (this.Api.World.Side.IsClient())
            {
                return;
            }

            // Flooring means a cycle ends on the first tick at or past the whole second: 9.99 s
            // against 10 keeps waiting, while 10.2 s completes.
            int finalTime = (int)Math.Floor(EssenceProcessingTimeCurrent);

            if (EssenceInfusionOutputItemId == null)
            {
                return;
            }

            if (EssenceInfusionTotalTimeToCompleteRecipe > finalTime)
            {
                // Before the time is reached, this only requests a resync so clients see the
                // progress.
                MarkDirty(true);
                return;
            }

            ItemSlot slot1 = Inventory[SlotInput];
            ItemStack stack1 = slot1.Itemstack;

            if (stack1 == null || stack1.StackSize <= 0) { return; }

            CollectibleObject collectible1 = stack1.Collectible;
            string path = collectible1?.Code?.Path;
            string[] armorParts = new string[]
            {
                "armorarm-tier1-eldrathium-",
                "armorarm-tier2-eldrathium-",
                "armorarm-tier3-eldrathium-",
                "armorwaist-tier1-eldrathium-",
                "armorwaist-tier2-eldrathium-",
                "armorwaist-tier3-eldrathium-",
                "armorneck-tier1-eldrathium-",
                "armorneck-tier2-eldrathium-",
                "armorneck-tier3-eldrathium-"
            };

            bool issoulbound = false;
            string soulboundplayeruid = null;

            // Armor inputs are recognised by these eldrathium prefixes, e.g. a path such as
            // "armorarm-tier1-eldrathium-damage" matches the first. Soulbound data is read only
            // when both attributes exist.
            bool isArmorMatch = path != null && armorParts.Any(p => path.Contains(p));
            if (isArmorMatch)
            {
                if (stack1.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && stack1.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                {
                    issoulbound = stack1.Attributes.GetBool(AttributeIsSoulboundTextOnly);
                    soulboundplayeruid = stack1.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly);
                }
            }

            AssetLocation outputId = new AssetLocation(EssenceInfusionOutputItemId);
            Item item = Api.World.GetItem(outputId);
            Block block = Api.World.GetBlock(outputId);

            ItemStack outputStack = null;

            if (item != null)
            {
                // The stack is built with amountIn items, but only its collectible is used below.
                outputStack = new ItemStack(item, amountIn);
            }
            else if (block != null)
            {
                outputStack = new ItemStack(block, amountIn);
            }
            else
            {
                RMReferences.Logger($"Could not resolve item or block for output ID: {outputId}");
                return;
            }

            // Full output puts the furnace into idle and restarts the timer, without touching the
            // input or the essence.
            if (!CanOutputItem(outputStack.Collectible, EssenceInfusionOutputAmount))
            {
                if (!PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
                {
                    PowerStatus = EArclightFurnacePowerStatus.idle.ToString();
                }
                if (EssenceProcessingTimeCurrent > 0)
                {
                    EssenceProcessingTimeCurrent = 0;
                }
                return;
            }

            // The wrong essence kind also restarts the timer and goes idle without charging.
            if (!IsConnectedProviderCorrectEssenceType())
            {
                EssenceProcessingTimeCurrent = 0;

                if (!PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString())) { PowerStatus = EArclightFurnacePowerStatus.idle.ToString(); }

                MarkDirty(true);
                return;
            }

            // Essence is charged before any output is written; when the charge fails nothing else
            // changes and the next tick tries again.
            if (!TryConsumeEssenceFromConnectedProvider(EssenceInfusionRequiredEssenceAmount))
            {
                return;
            }

            int remainingAmount = amountIn;

            int[] outputSlots = this.UsableOutputSlots;

            // Walks slots 11 to 18 in order, topping up stacks of the same collectible (compared
            // by reference) and starting new stacks in empty slots until the amount is placed. For
            // 3 items with max stack 64, slot 11 holding 63 takes 1 and an empty slot 12 takes 2.
            foreach (int index in outputSlots)
            {
                ItemSlot slot2 = Inventory[index];

                if (!slot2.Empty && slot2.Itemstack.Collectible == outputStack.Collectible)
                {
                    int spaceLeft = outputStack.Collectible.MaxStackSize - slot2.Itemstack.StackSize;
                    if (spaceLeft > 0)
                    {
                        int toAdd = Math.Min(remainingAmount, spaceLeft);
                        slot2.Itemstack.StackSize += toAdd;
                        remainingAmount -= toAdd;
                        slot2.MarkDirty();
                    }
                }
                // If slot is empty
                else if (slot2.Empty)
                {
                    int toAdd = Math.Min(remainingAmount, outputStack.Collectible.MaxStackSize);
                    if (toAdd > 0)
                    {
                        slot2.Itemstack = new ItemStack(outputStack.Collectible, toAdd);

                        // Soulbound data is written only to stacks started here, not to stacks
                        // that were topped up.
                        if (issoulbound && soulboundplayeruid != null)
                        {
                            slot2.Itemstack.Attributes.SetBool(AttributeIsSoulboundTextOnly, issoulbound);
                            slot2.Itemstack.Attributes.SetString(AttributeSoulboundPlayerIDTextOnly, soulboundplayeruid);
                        }

                        remainingAmount -= toAdd;
                        slot2.MarkDirty();
                    }
                }

                if (remainingAmount <= 0)
                {
                    break;
                }
            }

            // One input item is consumed per cycle, whatever the output amount.
            slot1.TakeOut(1);
            slot1.MarkDirty();

            // NextDouble returns a value in [0, 1), so about one cycle in five also yields a
            // primordial fragment, placed in the first output slot with room.
            bool chanceForFragment = this.Api.World.Rand.NextDouble() <= 0.2; // 20% chance
            if (chanceForFragment)
            {
                Item fragmentItem = Api.World.GetItem(new AssetLocation("dravolor:primordialfragment"));

                if (fragmentItem == null)
                {
                    RMReferences.Logger("Primordial fragment item not found.");
                    return;
                }

                bool fragmentPlaced = false;

                foreach (int index in outputSlots)
                {
                    if (index == SlotInput) continue; // Skip input slot for fragment

                    ItemSlot slot2 = Inventory[index];

                    if (!slot2.Empty && slot2.Itemstack.Item == fragmentItem)
                    {
                        int spaceLeft = fragmentItem.MaxStackSize - slot2.Itemstack.StackSize;
                        if (spaceLeft > 0)
                        {
                            slot2.Itemstack.StackSize += 1;
                            slot2.MarkDirty();
                            fragmentPlaced = true;
                            break;
                        }
                    }
                    else if (slot2.Empty)
                    {
                        slot2.Itemstack = new ItemStack(fragmentItem, 1);
                        slot2.MarkDirty();
                        fragmentPlaced = true;
                        break;
                    }
                }

                // A fragment with no room is logged and not produced.
                if (!fragmentPlaced)
                {
                    RMReferences.Logger("Fragment would be dropped, but no space left.");
                }
            }

            // Clearing the total time lets the next tick select the recipe again for the next item
            // in the stack.
            EssenceProcessingTimeCurrent = 0;
            ResetEssenceAndItemInfo();

            MarkDirty(true);
        }

        /// <summary>
        /// True when one output slot can take the whole amount at once. That is a stack of the same
        /// collectible with at least that much room, or an empty slot whose max stack size covers
        /// it. For amount 3, a stack of 62 under max 64 has room for only 2, so the check moves on
        /// to the next slot.
        /// </summary>
        private bool CanOutputItem(CollectibleObject targetCollectible, int amount)
        {
            int[] outputSlots = this.UsableOutputSlots;

            foreach (int index in outputSlots)
            {
                ItemSlot slot2 = Inventory[index];

                // If slot has matching item and enough room
                if (!slot2.Empty && slot2.Itemstack.Collectible == targetCollectible)
                {
                    int spaceLeft = targetCollectible.MaxStackSize - slot2.Itemstack.StackSize;
                    if (spaceLeft >= amount)
                        return true;
                }
                // If slot is empty and can fit
                else if (slot2.Empty)
                {
                    if (targetCollectible.MaxStackSize >= amount)
                        return true;
                }
            }

            return false; // Not enough room in any output slot
        }

        /// <summary>
        /// Acts only while a cycle is set (total time above 0). It clears the time, cost, output id
        /// and timers, sets the output amount back to 1 and resyncs. The required essence type and
        /// the provider fields are left as they are.
        /// </summary>
        public void ResetEssenceAndItemInfo()
        {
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


        //
        // EXTRA FUNCTIONS
        //
        private void IncreaseGrimoireDurability()
        {
            // Adds EssenceInfusionOutputAmount to the grimoire's durability, capped at the
            // maximum, e.g. 95/100 plus 10 gives 100. A full grimoire, or an input whose first
            // code part lacks "grimoire", is left alone.
            ItemSlot slot = Inventory[SlotInput];

            if (slot == null || slot.Empty || slot.Itemstack == null || slot.Itemstack.Collectible == null) { return; }

            ItemStack stack = slot.Itemstack;

            if (!stack.Collectible.FirstCodePart().Contains("grimoire")) { return; }

            int durability = stack.Collectible.GetRemainingDurability(stack);
            int maxDurability = stack.Collectible.GetMaxDurability(stack);

            if (durability >= maxDurability) { return; }

            int durabilityToAdd = EssenceInfusionOutputAmount;

            int newDurability = durability + durabilityToAdd;
            if (newDurability > maxDurability)
            {
                newDurability = maxDurability;
            }

            // Both the slot and the inventory entry are marked dirty so the new durability is
            // synced.
            stack.Collectible.SetDurability(stack, newDurability);

            slot.MarkDirty();
            Inventory.MarkSlotDirty(SlotInput);

            // Lowers the cached available essence after the tick has already charged the provider.
            ConsumeEssenceForGrimoireRepair();

            MarkDirty(true);
        }

        /// <summary>
        /// Subtracts the repair cost from the cached available amount and floors it at 0, e.g. 12 −
        /// 15 gives 0. The provider itself is not touched here.
        /// </summary>
        private void ConsumeEssenceForGrimoireRepair()
        {
            EssenceProviderAvailableEssenceAmount -= EssenceInfusionRequiredEssenceAmount;
            if (EssenceProviderAvailableEssenceAmount < 0)
            {
                EssenceProviderAvailableEssenceAmount = 0;
            }
        }
    }
}
