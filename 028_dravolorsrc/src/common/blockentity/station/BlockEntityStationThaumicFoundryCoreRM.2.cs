/*
 * Runs the foundry core block entity in Vintage Story. Its 32-slot display inventory holds a
 * recipe tablet in slot 0, ingredients in the slots after it, and charge upgrades in slots 11 and
 * 12. A one-second server tick and every slot change call RunChecksForTabletAndFuelSlots. When the
 * space above is air or a portal and a tablet is present, that method switches PowerStatus to
 * synthesis, places a portal block above, and copies the tablet's recipe from
 * DravoLor.ThaumicFoundryRecipes into per-entity dictionaries. RunThaumicFoundryCreateItem spends
 * ChargeCost, clears the ingredient slots, spawns the output above the portal and reloads the same
 * recipe.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using dravolor.src.client.renderer.block;
using dravolor.src.common.block.station;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
#endregion

namespace dravolor.src.common.blockentity.station;

/// <summary>
/// Implements IRotatable so that turning the block in a schematic updates MeshAngleRad through the
/// two OnTransformed overloads, which in turn rotates the mesh and every shelf item transform.
/// </summary>
public class BlockEntityStationThaumicFoundryCoreRM : BlockEntityDisplay, IRotatable
{

    public static string NAME { get; } = "BlockEntityStationThaumicFoundryCoreRM";
    /// <summary>
    /// Prefix of the inventory id; Initialize appends the block position as X/Y/Z, so a core at
    /// 100, 110, -20 gets this prefix followed by -100/110/-20 and each core position gets its own
    /// id.
    /// </summary>
    protected string ThaumicFoundryCoreInventoryIDTextOnly { get; } = "blockentity-thaumicfoundry-coreinventoryid_rm";
    protected ModSystemRifts RiftSys;
    /// <summary>
    /// Looked up on every access from the BEBehaviorAnimatable behaviour; it is null when the block
    /// has no such behaviour, which is why callers use the ?. operator.
    /// </summary>
    private BlockEntityAnimationUtil animUtil
    {
        get { return this.GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
    }

    //-----Custom
    private MagicStationThaumicFoundryRendererRM renderer;
    /// <summary>
    /// Caching accessor created in Initialize and used by the portal add and remove routines
    /// between Begin and WalkBlocks; it is disposed on block removal and on unload.
    /// </summary>
    protected ICachingBlockAccessor BlockAccess;
    /// <summary>
    /// Latch set when synthesis starts and cleared when the core goes idle;
    /// RunChecksForTabletAndFuelSlots starts a recipe only while it is false, so the repeated
    /// one-second checks do not restart the recipe on every tick.
    /// </summary>
    public bool ReadyToCraftItems { get; set; } = false;
    /// <summary>
    /// Holds the name of an EThaumicFoundryCorePowerStatus value as a string; every comparison in
    /// this class uses the enum's ToString(), and the portal block code is built by appending this
    /// string.
    /// </summary>
    public string PowerStatus { get; set; }
    public ParticleSystemRM ParticlesRM;

    public float GetModelOffsetX = 0.06f;
    public float GetModelOffsetZ = 0.02f;
    public float GetModelOffsetY = 0.45999998f;
    /// <summary>
    /// Client-side mesh built by the block from type and material, and drawn with mat in
    /// OnTesselation.
    /// </summary>
    private MeshData mesh;
    /// <summary>
    /// Variant strings copied from the placing item stack's attributes and persisted in the tree;
    /// initShelf does nothing while type is null.
    /// </summary>
    private string type;
    private string material;

    //-----Inventory
    public InventoryGeneric inventory;

    /// <summary>
    /// Flattened 4x4 matrix that rotates the mesh by MeshAngleRad about the block centre.
    /// </summary>
    private float[] mat;
    /// <summary>
    /// Rotation about the vertical axis in radians; it is saved in the tree and used both for the
    /// mesh and for every slot transform.
    /// </summary>
    public float MeshAngleRad { get; set; }
    /// <summary>
    /// Builds a fresh array holding every slot index, so for the 32-slot inventory it holds 0 to 31
    /// and any index inside the inventory is found in it.
    /// </summary>
    public int[] UsableSlots
    {
        get
        {
            int[] empty = new int[Inventory.Count];
            for ( int i = 0; i < Inventory.Count; i++ )
            {
                empty[i] = i;
            }
            return empty;
        }
    }

    //-----Custom
    public float InputTotalTimeToCompleteRecipe { get; set; } = 0;
    /// <summary>
    /// Copied from the loaded recipe's RunestoneTier and saved with the entity.
    /// </summary>
    public int RunestoneTierRecipe { get; set; } = 0;
    public float ProcessingTimeCurrent { get; set; } = 0;
    public float ProcessingTimeMax { get; set; } = 0;
    /// <summary>
    /// Charge available to recipes; RunThaumicFoundryCreateItem subtracts ChargeCost from it on
    /// each craft.
    /// </summary>
    public int CurrentStoredCharge { get; set; } = 0;
    public int UpgradeMaxStoredChargeSlot1 { get; set; } = 0;
    public int UpgradeMaxStoredChargeSlot2 { get; set; } = 0;
    /// <summary>
    /// Base capacity; Initialize sets it to 10 before computing the total.
    /// </summary>
    public int BaseMaxStoredCharge { get; set; } = 0;
    /// <summary>
    /// Capacity shown in the block info; Initialize and OnSlotModified recompute it as the base
    /// plus the two upgrade bonuses.
    /// </summary>
    public int TotalMaxStoredCharge { get; set; } = 0;

    /// <summary>
    /// Slot layout: slot 0 holds the tablet, and slots 11 and 12 hold capacity upgrades. Selection
    /// boxes map to slots by subtracting 3 from SelectionBoxIndex, so boxes 3, 14 and 15 address
    /// these three slots.
    /// </summary>
    public int SlotTablet = 0;
    public int SlotUpgradeMaxEnergy1 = 11;
    public int SlotUpgradeMaxEnergy2 = 12;

    //-----Custom
    public BlockEntityStationThaumicFoundryCoreRM()
    {
        // The factory gives every index, including SlotTablet, a plain ItemSlot, so which items go
        // where is decided by OnInteract and its helpers, not by the slots.
        inventory = new InventoryGeneric(32, null, null, delegate (int id, InventoryGeneric self) {
            if ( id == SlotTablet )
            {
                return new ItemSlot(self);
            }
            else
            {
                return new ItemSlot(self);
            }
        });
        // Hooking these events makes any slot change rerun the tablet and portal checks and
        // recompute capacity, and makes closing the inventory mark the chunk for saving.
        inventory.SlotModified += this.OnSlotModified;
        inventory.OnInventoryClosed += this.OnInventoryClosed;
        inventory.OnInventoryOpened += this.OnInvOpened;
    }

    public override InventoryBase Inventory
    {
        get { return inventory; }
    }

    public override string InventoryClassName
    {
        get { return "StationThaumicFoundryContents"; }
    }

    public virtual string DialogTitle
    {
        get { return Lang.Get("dravolor:ThaumicFoundry"); }
    }

    //-----Vanilla
    public override void Initialize(ICoreAPI api)
    {
        // base.Initialize runs first so that Api and Block are set before the inventory id, the
        // listeners and the animator below use them.
        base.Initialize(api);

        inventory.Pos = Pos;
        // LateInitialize gives the inventory its position-based id and the API it needs to resolve
        // stacks.
        inventory.LateInitialize(this.ThaumicFoundryCoreInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);

        // A freshly placed core has no saved status, so it starts idle; a loaded core keeps the
        // status read in FromTreeAttributes.
        if ( PowerStatus == null )
        {
            PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
        }

        BlockAccess = api.World.GetCachingBlockAccessor(false, false);

        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();

        // Drives OnGameTick1000 once per second on both sides; that method does its work only on
        // the server.
        RegisterGameTickListener(OnGameTick1000, 1000);

        if ( api.World.Side.IsClient() )
        {
            // The animator gets the block shape's Y rotation so the animation faces the same way
            // as the rendered shape, and its name is built from the block code's last part.
            float nextRot = Block.Shape.rotateY;
            animUtil?.InitializeAnimator("thaumicfoundrycore" + Block.LastCodePart(), null, null, new Vec3f(0f, nextRot, 0)); //starts animation here!
        }

        // Takes effect only on the server, since the check returns at once on the client. A loaded
        // core with a tablet but ReadyToCraftItems false starts synthesis here, while one already
        // flagged ready is left as it is.
        this.RunChecksForTabletAndFuelSlots(api.World, this.Pos);
        ParticlesRM = new ParticleSystemRM();

        if ( api is ICoreClientAPI )
        {
            // The renderer is registered for the AfterBlit stage; DisposeRenderer unregisters it
            // from the same stage.
            this.renderer = new MagicStationThaumicFoundryRendererRM(api as ICoreClientAPI, this.Pos);
            (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "magicstationthaumicfoundryrenderer");
        }

        // Builds the mesh if type was set but initShelf returned early, for example when the tree
        // was read before Api existed.
        if ( mesh == null && type != null )
        {
            initShelf();
        }

        // Capacity is the base of 10 plus the saved upgrade bonuses; with bonuses of 15 and 45 the
        // total is 70. This sum replaces any total read from the tree.
        BaseMaxStoredCharge = 10;
        TotalMaxStoredCharge = BaseMaxStoredCharge + UpgradeMaxStoredChargeSlot1 + UpgradeMaxStoredChargeSlot2;

    }

    //-----Profile Mat
    private void initShelf()
    {
        // Returns early without an API, without a variant type, or when the block is not the
        // foundry core block, so the mesh and slot limits are only touched once all three are
        // available.
        if ( this.Api == null || this.type == null || (!(this.Block is BlockStationThaumicFoundryCoreRM)) )
        {
            return;
        }
        if ( this.Api.Side == EnumAppSide.Client )
        {
            this.mesh = (this.Block as BlockStationThaumicFoundryCoreRM).GetOrCreateMesh(this.type, this.material);
            // Translating to the block centre, rotating and translating back turns the mesh about
            // the vertical axis through the middle of the block rather than about its corner.
            this.mat = Vintagestory.API.Client.Matrixf.Create().Translate(0.5f, 0.5f, 0.5f).RotateY(this.MeshAngleRad).Translate(-0.5f, -0.5f, -0.5f).Values;
        }

        int[] currentusableslots = UsableSlots;
        for ( int i = 0; i < this.Inventory.Count; i++ )
        {
            if ( !ArrayExtensions.Contains<int>(currentusableslots, i) )
            {
                this.Inventory[i].MaxSlotStackSize = 0;
            }
        }
    }

    //-----Profile Mat
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // Players without the unlocked-magic watched attribute, or with it set to false, only get
        // the single nudge line and none of the status details below.
        if ( !forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") )
        {
            // Special nudge if they don't have entitybehavior-player-ismagicunlocked_rm present
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        }
        else
        {
            // Three variants of the status text with one, two and three dots; this default covers
            // any PowerStatus other than idle or synthesis.
            string[] content = {
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + ".",
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + "..",
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + "..."
            };
            if ( this.PowerStatus.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()) )
            {
                content = new string[] {
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + ".",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + "..",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + "..."
                };
            }
            if ( this.PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()) )
            {
                content = new string[] {
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + ".",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + "..",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + "..."
                };
            }

            dsc.AppendLine("================================");
            // Chooses a variant from whole seconds elapsed modulo 3, so the dots cycle each
            // second; 7500 ms gives 7, and 7 % 3 = 1 selects the two-dot line.
            dsc.AppendLine(content[(int) (Api.World.ElapsedMilliseconds / 1000f) % 3]);

            // Air or a portal block above counts as a clear space, matching the test in
            // RunChecksForTabletAndFuelSlots; any other block there keeps synthesis off, so the
            // hint asks the player to remove it.
            if ( inventory[SlotTablet].Empty )
            {
                if ( forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Id == 0 ||
                    forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-") )
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-missingtablet"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-removeblockabove"));
                }
            }
            else
            {
                if ( forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Id == 0 ||
                forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-") )
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-synthesisisactive"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-removeblockabove"));
                }
            }
            dsc.AppendLine("================================");

            // Shows stored charge against capacity, such as 12/70, followed by the cost the loaded
            // recipe will take from it.
            dsc.AppendLine(Lang.Get("Total stored charge: <font color=\"#99c9f9\">{0}/{1}</font>", this.CurrentStoredCharge, this.TotalMaxStoredCharge));
            dsc.AppendLine(Lang.Get("Recipe charge cost: <font color=\"#99c9f9\">{0}</font>", this.ChargeCost));
            dsc.AppendLine("================================");

            // The recipe section appears only during synthesis and only while a next ingredient is
            // set.
            if ( (this.PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString())) )
            {
                if ( this.NextIngredientInRecipe != null )
                {
                    if ( !this.inventory[0].Empty )
                    {
                        string itemName = "Invalid object";
                        // If both an output item and an output block are set, the block's name is
                        // shown because it is assigned last; with neither, the placeholder text
                        // stays.
                        if ( this.OutputItemId != null && this.OutputItemId != "" )
                        {
                            ItemStack itemstack = new ItemStack(this.Api.World.GetItem(new AssetLocation(this.OutputItemId)), this.OutputAmount);
                            itemName = itemstack.GetName();
                        }
                        if ( this.OutputBlockId != null && this.OutputBlockId != "" )
                        {
                            ItemStack itemstack2 = new ItemStack(this.Api.World.GetBlock(new AssetLocation(this.OutputBlockId)), this.OutputAmount);
                            itemName = itemstack2.GetName();
                        }

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-recipe") + "<font color=\"#99c9f9\"> " + itemName + " x" + this.OutputAmount + "</font>");
                        dsc.AppendLine("================================");
                    }

                    // Sneaking switches the section from the single next ingredient to the full
                    // ingredient list of the tablet in slot 0.
                    if ( forPlayer.Entity.Controls.Sneak )
                    {

                        if ( !inventory[SlotTablet].Empty )
                        {
                            string currentRecipe = Regex.Replace(inventory[SlotTablet].Itemstack.Collectible.FirstCodePart(1), "-", "");//gets recipe id from the tablet code so that this shows the ingredient list of the tablet being used
                            ThaumicFoundryRecipes myrecipe = DravoLor.ThaumicFoundryRecipes[currentRecipe];

                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-ingredientlist"));
                            // Walks the slot enum in value order, so ingredients print in slot
                            // order; a wildcard code prints its generic description, while a real
                            // code prints the item or block name with the recipe amount.
                            foreach ( ESynthesisRecipeSlot recipeSlot in Enum.GetValues(typeof(ESynthesisRecipeSlot)) )
                            {
                                if ( myrecipe != null && myrecipe.IngredientItems.ContainsKey(recipeSlot.ToString()) )
                                {
                                    AssetLocation currentingredient = myrecipe.IngredientItems[recipeSlot.ToString()];
                                    int currentingredientamount = myrecipe.IngredientAmounts[recipeSlot.ToString()];

                                    if ( currentingredient.ToString().Equals("dravolor:wildcard-essenceashtier1") )
                                    {
                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", "1") + " x" + currentingredientamount + "</font>");
                                    }
                                    if ( currentingredient.ToString().Equals("dravolor:wildcard-elementalcrystalssmall") )
                                    {
                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + " x" + currentingredientamount + "</font>");
                                    }
                                    if ( currentingredient.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium") )
                                    {
                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + " x" + currentingredientamount + "</font>");
                                    }
                                    if ( currentingredient.ToString().Equals("dravolor:wildcard-elementalcrystalslarge") )
                                    {
                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + " x" + currentingredientamount + "</font>");
                                    }

                                    if ( this.Api.World.GetItem(currentingredient) != null )
                                    {
                                        ItemStack nextitemstack = new ItemStack(this.Api.World.GetItem(currentingredient), currentingredientamount);

                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + nextitemstack.GetName() + " x" + nextitemstack.StackSize + "</font>");
                                    }
                                    if ( this.Api.World.GetBlock(currentingredient) != null )
                                    {
                                        ItemStack nextitemstack2 = new ItemStack(this.Api.World.GetBlock(currentingredient), currentingredientamount);

                                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + nextitemstack2.GetName() + " x" + nextitemstack2.StackSize + "</font>");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The four wildcard codes are checked first; any other code is resolved as
                        // an item and then as a block, and only lookups that succeed print a line.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-nextingredient"));
                        if ( this.NextIngredientInRecipe != null && this.NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-essenceashtier1") )
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", "1") + "</font>");
                        }
                        else if ( this.NextIngredientInRecipe != null && this.NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalssmall") )
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + "</font>");
                        }
                        else if ( this.NextIngredientInRecipe != null && this.NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium") )
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + "</font>");
                        }
                        else if ( this.NextIngredientInRecipe != null && this.NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalslarge") )
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + "</font>");
                        }
                        else
                        {
                            if ( this.Api.World.GetItem(new AssetLocation(this.NextIngredientInRecipe)) != null )
                            {
                                dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(this.Api.World.GetItem(new AssetLocation(this.NextIngredientInRecipe)), 1).GetName() + "</font>");
                            }
                            if ( this.Api.World.GetBlock(new AssetLocation(this.NextIngredientInRecipe)) != null )
                            {
                                dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(this.Api.World.GetBlock(new AssetLocation(this.NextIngredientInRecipe)), 1).GetName() + "</font>");
                            }
                        }
                    }
                }
                dsc.AppendLine("================================");
            }

            // Converts the looked-at selection box to a slot index with the same minus-3 offset
            // that OnInteract uses, so looking at the tablet or an upgrade holder shows its label.
            int num = forPlayer.CurrentBlockSelection.SelectionBoxIndex - 3;
            if ( num == this.SlotTablet )
            {
                dsc.AppendLine(" ");
                dsc.AppendLine("<font color=\"#DEB887\">Tablet Slot</font>");
            }
            if ( num == this.SlotUpgradeMaxEnergy1 )
            {
                dsc.AppendLine(" ");
                dsc.AppendLine("<font color=\"#DEB887\">Upgrade Slot</font>");
            }
            if ( num == this.SlotUpgradeMaxEnergy2 )
            {
                dsc.AppendLine(" ");
                dsc.AppendLine("<font color=\"#DEB887\">Upgrade Slot</font>");
            }
        }
    }

    //-----Profile Mat
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The base call restores the common block entity fields before the foundry's own keys are
        // read.
        base.FromTreeAttributes(tree, worldForResolving);

        this.type = tree.GetString("type", null);
        this.material = tree.GetString("material", null);

        this.MeshAngleRad = tree.GetFloat("meshAngleRad", 0f);
        UpgradeMaxStoredChargeSlot1 = tree.GetInt("upgradestoredchargeslot1", 0);
        UpgradeMaxStoredChargeSlot2 = tree.GetInt("upgradestoredchargeslot2", 0);
        CurrentStoredCharge = tree.GetInt("blockentity-thaumicfoundry-currentstoredcharge_rm", 0);
        TotalMaxStoredCharge = tree.GetInt("blockentity-thaumicfoundry-maxstoredcharge_rm", 0);
        ReadyToCraftItems = tree.GetBool("blockentity-thaumicfoundry-readytocraft_rm", false);
        PowerStatus = tree.GetString("blockentity-station-powerstatus_rm", EThaumicFoundryCorePowerStatus.idle.ToString());
        // The inventory is read from its own subtree under the "inventory" key, which
        // ToTreeAttributes writes.
        inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

        // AfterBlocksLoaded lets the loaded stacks resolve against the world; it is skipped when
        // the tree is read before Initialize, while Api is still null.
        if ( this.Api != null )
        {
            this.inventory.AfterBlocksLoaded(this.Api.World);
        }

        RunestoneTierRecipe = tree.GetInt("blockentity-thaumicfoundry-runestonetier-recipe_rm", 0);
        CraftingRecipePaused = tree.GetBool("blockentity-thaumicfoundry-craftingrecipepaused_rm", false);
        // A missing next ingredient loads as the empty string rather than null, so later null
        // checks on it pass.
        NextIngredientInRecipe = tree.GetString("blockentity-thaumicfoundry-nextingredient_rm", "");
        OutputItemId = tree.GetString("blockentity-thaumicfoundry-outputitemid_rm", null);
        OutputBlockId = tree.GetString("blockentity-thaumicfoundry-outputblockid_rm", null);
        OutputAmount = tree.GetInt("blockentity-thaumicfoundry-outputamount_rm", 0);
        ChargeCost = tree.GetInt("blockentity-thaumicfoundry-chargecost_rm", 0);

        // The dictionaries are rebuilt from the saved strings only when none are in memory, so a
        // running entity that receives a synced tree keeps its current dictionaries. Keys and
        // values are paired by position: keys "a,b" and values "x,y" give {a: x, b: y}.
        if ( IngredientItems == null )
        {
            List<String> key_listA = new List<String>();
            List<String> value_listA = new List<String>();

            if ( tree.GetString("testarray1key", null) != null && tree.GetString("testarray1value", null) != null )
            {
                key_listA = tree.GetString("testarray1key", null).Split(',').ToList();
                value_listA = tree.GetString("testarray1value", null).Split(',').ToList();
                IngredientItems = key_listA.Zip(value_listA, (x, y) => (x, y)).ToDictionary(x => x.Item1, x => new AssetLocation(x.Item2));
            }
        }

        if ( IngredientAmounts == null )
        {
            List<String> key_listB = new List<String>();
            List<String> value_listB = new List<String>();

            if ( tree.GetString("testarray2key", null) != null && tree.GetString("testarray2value", null) != null )
            {
                key_listB = tree.GetString("testarray2key", null).Split(',').ToList();
                value_listB = tree.GetString("testarray2value", null).Split(',').ToList();
                // Amounts are parsed with int.Parse, so every saved amount must be an integer
                // string; Zip stops at the shorter of the two lists.
                IngredientAmounts = key_listB.Zip(value_listB, (x, y) => (x, y)).ToDictionary(x => x.Item1, x => int.Parse(x.Item2));
            }
        }

        // Runs after type and material are known so that the mesh can be built as soon as an API
        // is present.
        this.initShelf();
    }

    //-----Profile Mat
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        tree.SetString("type", this.type);
        tree.SetString("material", this.material);

        tree.SetFloat("meshAngleRad", this.MeshAngleRad);
        tree.SetInt("upgradestoredchargeslot1", UpgradeMaxStoredChargeSlot1);
        tree.SetInt("upgradestoredchargeslot2", UpgradeMaxStoredChargeSlot2);
        tree.SetInt("blockentity-thaumicfoundry-currentstoredcharge_rm", CurrentStoredCharge);
        tree.SetInt("blockentity-thaumicfoundry-maxstoredcharge_rm", TotalMaxStoredCharge);
        tree.SetString("blockentity-station-powerstatus_rm", PowerStatus);
        tree.SetBool("blockentity-thaumicfoundry-readytocraft_rm", ReadyToCraftItems);
        // The inventory is written as a separate subtree under "inventory", mirroring the read in
        // FromTreeAttributes.
        var tag = new TreeAttribute();
        inventory.ToTreeAttributes(tag);
        tree["inventory"] = tag;
        tree.SetInt("blockentity-thaumicfoundry-runestonetier-recipe_rm", RunestoneTierRecipe);
        tree.SetBool("blockentity-thaumicfoundry-craftingrecipepaused_rm", CraftingRecipePaused);

        // Written only when set; on load an absent value becomes the empty string.
        if ( NextIngredientInRecipe != null )
        {
            tree.SetString("blockentity-thaumicfoundry-nextingredient_rm", NextIngredientInRecipe);
        }

        tree.SetString("blockentity-thaumicfoundry-outputitemid_rm", OutputItemId);
        tree.SetString("blockentity-thaumicfoundry-outputblockid_rm", OutputBlockId);
        tree.SetInt("blockentity-thaumicfoundry-outputamount_rm", OutputAmount);
        tree.SetInt("blockentity-thaumicfoundry-chargecost_rm", ChargeCost);

        //-----Dictionary Save
        if ( IngredientItems != null && IngredientAmounts != null )
        {
            if ( !inventory[SlotTablet].Empty )
            {
                string key_stringA = "";
                string value_stringA = "";
                string key_stringB = "";
                string value_stringB = "";

                string currentRecipe = Regex.Replace(inventory[SlotTablet].Itemstack.Collectible.FirstCodePart(1), "-", "");
                if ( DravoLor.ThaumicFoundryRecipes.ContainsKey(currentRecipe) )
                {
                    ThaumicFoundryRecipes myrecipe = DravoLor.ThaumicFoundryRecipes[currentRecipe];

                    foreach ( KeyValuePair<String, AssetLocation> entry in IngredientItems )
                    {
                        key_stringA += entry.Key + ",";
                        value_stringA += entry.Value + ",";
                    }
                    foreach ( KeyValuePair<String, int> entry in IngredientAmounts )
                    {
                        key_stringB += entry.Key + ",";
                        value_stringB += entry.Value + ",";
                    }

                    key_stringA = key_stringA.TrimEnd(',');
                    value_stringA = value_stringA.TrimEnd(',');
                    key_stringB = key_stringB.TrimEnd(',');
                    value_stringB = value_stringB.TrimEnd(',');

                    tree.SetString("testarray1key", key_stringA);
                    tree.SetString("testarray1value", value_stringA);
                    tree.SetString("testarray2key", key_stringB);
                    tree.SetString("testarray2value", value_stringB);
                }
            }
        }
    }

    private void OnInvOpened(IPlayer player)
    {
    }

    private void OnInventoryClosed(IPlayer player)
    {
        // Marks the chunk as modified so that the changes made while the inventory was open are
        // saved with the chunk.
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    //---Custom
    private void OnSlotModified(int slot)
    {
        // Rechecks the tablet and portal first, so inserting or removing the tablet switches
        // synthesis on or off straight away.
        RunChecksForTabletAndFuelSlots(Api.World, Pos);

        // Each upgrade slot maps the item code to a bonus. A path containing magecandle-ritual-
        // gives 5, artifactcore- gives 15, and a manatorch- path with -lantern- and without
        // -inert- gives 45. Anything else, or an empty slot, gives 0. The tests run in this order,
        // so the first match wins.
        if ( slot.Equals(SlotUpgradeMaxEnergy1) )
        {
            if ( inventory[slot].Empty )
            {
                UpgradeMaxStoredChargeSlot1 = 0;
            }
            if ( !inventory[slot].Empty )
            {
                if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("magecandle-ritual-") )
                {
                    UpgradeMaxStoredChargeSlot1 = 5;
                }
                else if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("artifactcore-") )
                {
                    UpgradeMaxStoredChargeSlot1 = 15;
                }
                else if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("manatorch-") &&
                    inventory[slot].Itemstack.Collectible.Code.Path.Contains("-lantern-") &&
                    !inventory[slot].Itemstack.Collectible.Code.Path.Contains("-inert-") )
                {
                    UpgradeMaxStoredChargeSlot1 = 45;
                }
                else
                {
                    UpgradeMaxStoredChargeSlot1 = 0;
                }
            }
        }

        if ( slot.Equals(SlotUpgradeMaxEnergy2) )
        {
            if ( inventory[slot].Empty )
            {
                UpgradeMaxStoredChargeSlot2 = 0;
            }
            if ( !inventory[slot].Empty )
            {
                if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("magecandle-ritual-") )
                {
                    UpgradeMaxStoredChargeSlot2 = 5;
                }
                else if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("artifactcore-") )
                {
                    UpgradeMaxStoredChargeSlot2 = 15;
                }
                else if ( inventory[slot].Itemstack.Collectible.Code.Path.Contains("manatorch-") &&
                    inventory[slot].Itemstack.Collectible.Code.Path.Contains("-lantern-") &&
                    !inventory[slot].Itemstack.Collectible.Code.Path.Contains("-inert-") )
                {
                    UpgradeMaxStoredChargeSlot2 = 45;
                }
                else
                {
                    UpgradeMaxStoredChargeSlot2 = 0;
                }
            }
        }

        // Base 10 with a ritual candle in one slot and an active lantern torch in the other gives
        // 10 + 5 + 45 = 60.
        TotalMaxStoredCharge = BaseMaxStoredCharge + UpgradeMaxStoredChargeSlot1 + UpgradeMaxStoredChargeSlot2;

        // Refreshes Block from the world. MarkDirty is then called with true on the server, which
        // also asks clients to redraw, and with false on the client, before the chunk is flagged
        // for saving.
        Block = Api.World.BlockAccessor.GetBlock(Pos);
        MarkDirty(Api.Side == EnumAppSide.Server);
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    public int getInventoryStackLimit()
    {
        return 64;
    }

    //---Profile Mat
    internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        // Players without the unlocked-magic attribute only get the message, and the method
        // returns false without touching the inventory.
        if ( !byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") )
        {
            // Special nudge if they don't have entitybehavior-player-ismagicunlocked_rm present
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }

        // Items opt in through collectible attributes: tabletshelveable routes to the tablet slot,
        // and thaumicfoundryupgradeshelveable1 routes to the upgrade slots. Items with neither
        // attribute end in a false return.
        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        var stack = slot.Itemstack;
        var collectible = stack?.Collectible;

        bool tabletshelveable = (collectible?.Attributes != null) && collectible.Attributes["tabletshelveable"].AsBool(false);
        bool upgradeshelveable1 = (collectible?.Attributes != null) && collectible.Attributes["thaumicfoundryupgradeshelveable1"].AsBool(false);

        // An empty hand takes one item back from the looked-at slot instead of placing anything.
        if ( slot.Empty )
        {
            return TryTake(byPlayer, blockSel);
        }
        if ( tabletshelveable )
        {
            if ( !tabletshelveable ) return false;

            // Uses the held block's place sound, or falls back to the generic build sound for
            // items and for blocks without one.
            var placeSound = slot.Itemstack?.Block?.Sounds?.Place?.Location;

            // If the tablet cannot be placed, control falls through to the upgrade check below.
            if ( TryPutTablet(slot, blockSel, byPlayer) )
            {
                Api.World.PlaySoundAt(placeSound != null ? placeSound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16, 1f);
                return true;
            }
        }
        if ( upgradeshelveable1 )
        {
            if ( !upgradeshelveable1 ) return false;

            var placeSound = slot.Itemstack?.Block?.Sounds?.Place?.Location;

            if ( TryPutUpgrade1(slot, blockSel, byPlayer) )
            {
                Api.World.PlaySoundAt(placeSound != null ? placeSound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16, 1f);
                return true;
            }
        }
        return false;
    }

    //---Profile Mat
    private bool TryPutTablet(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        // Only selection box 3, which is slot 0, accepts a tablet; any other box returns false at
        // once.
        int index = blockSel.SelectionBoxIndex - 3;
        if ( index != SlotTablet ) return false;
        if ( !ArrayExtensions.Contains<int>(UsableSlots, index) ) return false;

        // Each pass reads the same slot k = index. If that slot is empty, one item is moved from
        // the hand and the method returns whether anything moved; if it is filled, the method ends
        // with false.
        for ( int i = 0; i < Inventory.Count; i++ )
        {
            int k = index;
            if ( Inventory[k].Empty )
            {
                if ( !player.Entity.RightHandItemSlot.Empty && (player.Entity.RightHandItemSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM) )
                {
                    updateMeshes();
                    MarkDirty(true);
                }

                // TryPutInto moves at most one item; the meshes are then rebuilt and the block is
                // marked dirty so the tablet shows on the shelf.
                int moved = slot.TryPutInto(Api.World, Inventory[k], 1);

                updateMeshes();
                MarkDirty(true);
                return moved > 0;
            }
        }
        return false;
    }

    //---Custom
    private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        // Boxes 14 and 15 select upgrade slots 11 and 12. One item is moved only into an empty
        // slot, so an occupied holder rejects a second upgrade.
        int num = blockSel.SelectionBoxIndex - 3;
        if ( num != SlotUpgradeMaxEnergy1 && num != SlotUpgradeMaxEnergy2 ) return false;
        if ( !ArrayExtensions.Contains<int>(UsableSlots, num) ) return false;

        int num2 = num;
        if ( Inventory[num2].Empty )
        {
            updateMeshes();
            MarkDirty(true);

            int moved = slot.TryPutInto(Api.World, Inventory[num2], 1);

            updateMeshes();
            MarkDirty(true);
            return moved > 0;
        }
        return false;
    }

    //---Profile Mat
    private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        // Only the tablet and the two upgrade slots can be emptied by hand; ingredient slots
        // cannot be reached this way.
        int index = blockSel.SelectionBoxIndex - 3;
        if ( index != SlotTablet && index != SlotUpgradeMaxEnergy1 && index != SlotUpgradeMaxEnergy2 ) return false;

        if ( !inventory[index].Empty )
        {
            // One item is taken out. TryGiveItemstack lowers the stack by what the player
            // received, so any remainder is dropped half a block off the player's position.
            ItemStack itemstack = inventory[index].TakeOut(1);
            if ( byPlayer.InventoryManager.TryGiveItemstack(itemstack) )
            {
                var sound = itemstack.Block?.Sounds?.Place?.Location;
                Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16, 1f);
            }
            if ( itemstack.StackSize > 0 )
            {
                Api.World.SpawnItemEntity(itemstack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5), null);
            }
            updateMeshes();
            MarkDirty(true);

            // Removing the tablet drops slots 0 to 10 above the core, so ingredients gathered for
            // its recipe come back out.
            if ( index == SlotTablet )
            {
                DropAllSynthesisInventoryContents(true);
            }
            return true;
        }
        return false;
    }

    private void SetDialogValues(ITreeAttribute dialogTree)
    {

    }

    //---Profile Mat
    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);
        // Type and material come from the placing stack; without a stack both stay null and
        // initShelf returns early.
        this.type = byItemStack?.Attributes.GetString("type", null);
        this.material = byItemStack?.Attributes.GetString("material", null);
        this.initShelf();
    }

    //---Custom
    public override void OnBlockRemoved()
    {
        // The portal above is removed before the base cleanup while Api and BlockAccess are still
        // usable; the caching accessor and the client renderer are released afterwards.
        this.RunRemoveThaumicFoundryPortal(this.Api.World, this.Pos);
        base.OnBlockRemoved();
        this.BlockAccess?.Dispose();
        this.DisposeRenderer();
    }

    //---Custom
    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Every slot, including the tablet and the upgrades, is dropped at the core's corner
        // position before the portal is removed.
        DropAllInventoryContents();
        this.RunRemoveThaumicFoundryPortal(this.Api.World, this.Pos);
        base.OnBlockBroken();
    }

    //-----Vanilla
    public override void OnBlockUnloaded()
    {
        // Releases the same resources as removal but leaves the portal and the inventory in place.
        base.OnBlockUnloaded();
        this.BlockAccess?.Dispose();
        this.DisposeRenderer();
    }

    private void DisposeRenderer()
    {
        // Unregisters from the same AfterBlit stage used at registration and nulls the field, so a
        // second call does nothing.
        if ( this.renderer != null )
        {
            (this.Api as ICoreClientAPI)?.Event.UnregisterRenderer(this.renderer, EnumRenderStage.AfterBlit);
            this.renderer.Dispose();
            this.renderer = null;
        }
    }

    public override void OnReceivedServerPacket(int packetid, byte[] data)
    {
        // Packet id 1001 from the server makes the client close this inventory for its own player.
        if ( packetid == 1001 )
        {
            ((Api.World as IClientWorldAccessor).Player as IPlayer).InventoryManager.CloseInventory(Inventory);
        }
    }

    //-----Profile Mat
    protected override float[][] genTransformationMatrices()
    {
        // Builds one matrix per slot but fills only the tablet slot and the two upgrade slots,
        // leaving the other entries null. For each filled slot, an offset chosen from -north,
        // -south, -east or -west in the block code is rotated by MeshAngleRad and applied after
        // the model is turned about the vertical axis through the block centre.
        this.tfMatrices = new float[this.Inventory.Count][];
        for ( int i = 0; i < this.Inventory.Count; i++ )
        {
            if ( i == this.SlotTablet )
            {
                float x = -0.25f;
                float y = 0.205f;
                float z = 0.285f;
                // The starting values equal the -north case, so a code containing none of the four
                // direction words renders like north.
                if ( this.Block.Code.Path.Contains("-north") )
                {
                    x = -0.25f;
                    y = 0.205f;
                    z = 0.285f;
                }
                if ( this.Block.Code.Path.Contains("-south") )
                {
                    x = 0.25f;
                    y = 0.205f;
                    z = 0.785f;
                }
                if ( this.Block.Code.Path.Contains("-east") )
                {
                    x = -0.25f;
                    y = 0.205f;
                    z = 0.785f;
                }
                if ( this.Block.Code.Path.Contains("-west") )
                {
                    x = 0.25f;
                    y = 0.205f;
                    z = 0.285f;
                }

                Vec3f nudge = new Vec3f(x, y, z);
                // Rotating the offset by the same angle keeps the item at the same spot relative
                // to the model when the model is turned; the zero w component rotates the vector
                // without translating it.
                nudge = new Matrixf().RotateY(this.MeshAngleRad).TransformVector(nudge.ToVec4f(0f)).XYZ;
                // Scale is the outermost step, so the tablet is drawn at double size and its
                // offset is doubled too: x = -0.25 moves it half a block.
                this.tfMatrices[i] = new Matrixf()
                    .Scale(2f, 2f, 2f)
                    .Translate(nudge.X, nudge.Y, nudge.Z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateY(this.MeshAngleRad)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }
            if ( i == this.SlotUpgradeMaxEnergy1 )
            {
                float x = -0.375f;
                float y = 0.09f;
                float z = 0.375f;
                if ( this.Block.Code.Path.Contains("-north") )
                {
                    x = -0.375f;
                    y = 0.09f;
                    z = 0.375f;
                }
                if ( this.Block.Code.Path.Contains("-south") )
                {
                    x = -0.875f;
                    y = 0.09f;
                    z = 0.875f;
                }
                if ( this.Block.Code.Path.Contains("-east") )
                {
                    x = -0.375f;
                    y = 0.09f;
                    z = 0.875f;
                }
                if ( this.Block.Code.Path.Contains("-west") )
                {
                    x = 0.125f;
                    y = 0.09f;
                    z = 0.375f;
                }
                Vec3f nudge = new Vec3f(x, y, z);
                nudge = new Matrixf().RotateY(this.MeshAngleRad).TransformVector(nudge.ToVec4f(0f)).XYZ;
                this.tfMatrices[i] = new Matrixf()
                    .Translate(nudge.X, nudge.Y, nudge.Z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateY(this.MeshAngleRad)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }
            if ( i == this.SlotUpgradeMaxEnergy2 )
            {
                // The second upgrade slot uses 0.375, 0.09, 0.375 for every direction, so only the
                // MeshAngleRad rotation positions it.
                float x = 0.375f;
                float y = 0.09f;
                float z = 0.375f;
                if ( this.Block.Code.Path.Contains("-north") )
                {
                    x = 0.375f;
                    y = 0.09f;
                    z = 0.375f;
                }
                if ( this.Block.Code.Path.Contains("-south") )
                {
                    x = 0.375f;
                    y = 0.09f;
                    z = 0.375f;
                }
                if ( this.Block.Code.Path.Contains("-east") )
                {
                    x = 0.375f;
                    y = 0.09f;
                    z = 0.375f;
                }
                if ( this.Block.Code.Path.Contains("-west") )
                {
                    x = 0.375f;
                    y = 0.09f;
                    z = 0.375f;
                }
                Vec3f nudge = new Vec3f(x, y, z);
                nudge = new Matrixf().RotateY(this.MeshAngleRad).TransformVector(nudge.ToVec4f(0f)).XYZ;
                this.tfMatrices[i] = new Matrixf()
                    .Translate(nudge.X, nudge.Y, nudge.Z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateY(this.MeshAngleRad)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }
        }

        return this.tfMatrices;
    }

    //---Profile Mat
    public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
    {
        // Converts degrees to radians with 0.017453292, about π/180, and subtracts the result, so
        // a 90-degree rotation lowers the angle by about 1.5708. The new value is written back
        // into the tree so the transformed copy carries it.
        this.MeshAngleRad = tree.GetFloat("meshAngleRad", 0f);
        this.MeshAngleRad -= degreeRotation * 0.017453292f;
        tree.SetFloat("meshAngleRad", this.MeshAngleRad);
    }

    //---Profile Mat
    public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
    {
        // Applies the same conversion for the overload that also carries id remapping tables,
        // which this entity does not use.
        this.MeshAngleRad = tree.GetFloat("meshAngleRad", 0f);
        this.MeshAngleRad -= degreeRotation * 0.017453292f;
        tree.SetFloat("meshAngleRad", this.MeshAngleRad);
    }

    //---Profile Mat
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // The custom mesh is added before the base pass, so the displayed items are drawn on top
        // of it. Returning true keeps the default block mesh from being drawn as well.
        mesher.AddMeshData(this.mesh, this.mat);
        base.OnTesselation(mesher, tessThreadTesselator);
        return true;
    }

    //---Custom
    private void OnGameTick1000(float dt)
    {
        // On the server, finds the first slot in enum value order whose key is still in
        // IngredientItems and makes its code the next ingredient. It marks dirty only when the
        // value changes, so clients are not resent the same state every second. The tablet and
        // portal check runs afterwards.
        if ( Api.World.Side == EnumAppSide.Server )
        {
            if ( IngredientItems != null )
            {
                foreach ( ESynthesisRecipeSlot content in Enum.GetValues(typeof(ESynthesisRecipeSlot)) )
                {
                    if ( IngredientItems.ContainsKey(content.ToString()) )
                    {
                        if ( !(NextIngredientInRecipe != null && NextIngredientInRecipe.Equals(IngredientItems[content.ToString()].ToString())) )
                        {
                            NextIngredientInRecipe = IngredientItems[content.ToString()].ToString();
                            MarkDirty(true);
                        }
                        // The break stops at the first key found, so later slots stay ignored
                        // until the earlier keys are gone from the dictionary.
                        break;
                    }
                }
            }

            RunChecksForTabletAndFuelSlots(Api.World, Pos);
        }
    }

    //---Custom
    private void SendPlayerMessage(Entity entityIn, String messageIn)
    {
        // Acts only on the client side; on the server this call does nothing.
        if ( entityIn.World.Side.IsClient() )
        {
            RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);

        }
    }

    //---Custom
    public void RunChecksForTabletAndFuelSlots(IWorldAccessor world, BlockPos pos)
    {
        // Runs on the server only, and the block above decides the state. A solid non-portal block
        // forces idle and clears the latch. Otherwise a tablet in slot 0 starts synthesis once,
        // and an empty slot 0 returns the core to idle once. The ReadyToCraftItems latch keeps the
        // start and stop branches from repeating on every tick.
        if ( world.Api.Side == EnumAppSide.Server )
        {
            if ( pos != null )
            {
                if ( world.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Id != 0 && !world.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-") )
                {
                    PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
                    ReadyToCraftItems = false;
                    // RunRemoveThaumicFoundryPortal clears only air or portal blocks, so the
                    // blocking block itself stays where it is.
                    RunRemoveThaumicFoundryPortal(Api.World, pos);
                    MarkDirty(true);
                }
                else
                {
                    if ( !inventory[SlotTablet].Empty )
                    {
                        if ( !ReadyToCraftItems )
                        {
                            PowerStatus = EThaumicFoundryCorePowerStatus.synthesis.ToString();
                            ReadyToCraftItems = true;
                            RunAddThaumicFoundryProtal(Api.World, pos, this.PowerStatus);
                            // The recipe id is the tablet item's code part at position 1 with
                            // hyphens stripped; Itemstack.Item is read here, so the tablet stack
                            // must be an item.
                            string nextitemString = Regex.Replace(inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                            RunThaumicFoundryStartItemBlockCreationProcess(nextitemString);
                            MarkDirty(true);
                        }
                    }
                    else
                    {
                        if ( ReadyToCraftItems )
                        {
                            PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
                            ReadyToCraftItems = false;
                            RunRemoveThaumicFoundryPortal(Api.World, pos);
                            MarkDirty(true);
                        }
                    }

                }
            }
        }
    }

    //---Single Used
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, String messageIn)
    {
        if ( byEntityIn.World.Side == EnumAppSide.Server )
        {
            // Looks the player up by UID and casts to IServerPlayer, which holds on the server
            // side this branch requires.
            IServerPlayer serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;

            // The message key gets the dravolor: domain prefix and is sent to that player as a
            // notification in the general chat group.
            serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
        }
    }

    //---Custom
    public void RunThaumicFoundryResetItemBlockCreationProcess(Boolean dropinventory)
    {
        // Returns the core to idle with empty recipe dictionaries and zeroed output and cost. It
        // leaves ReadyToCraftItems unchanged, and it drops the slots only when dropinventory is
        // true.
        PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
        InputTotalTimeToCompleteRecipe = 0F;
        IngredientItems = new Dictionary<string, AssetLocation>();
        IngredientAmounts = new Dictionary<string, int>();
        OptionalIngredientItems = new Dictionary<string, AssetLocation>();
        OptionalIngredientAmounts = new Dictionary<string, int>();
        RunestoneTierRecipe = 0;
        OutputItemId = null;
        OutputBlockId = null;
        OutputAmount = 0;
        ChargeCost = 0;
        if ( dropinventory == true ) DropAllInventoryContents();
        NextIngredientInRecipe = "";
        MarkDirty(true);
    }

    //---Custom
    public void RunThaumicFoundryCreateItem(IWorldAccessor worldIn)
    {
        // ChargeCost is deducted before any output is built.
        CurrentStoredCharge -= this.ChargeCost;

        // An item output clears every slot except the tablet and the upgrades, spawns the stack
        // 1.5 blocks above the core's centre with the custom spawn effect, and reloads the recipe
        // from the tablet still in slot 0, so the next craft starts at once.
        if ( OutputItemId != null && OutputItemId != "" )
        {
            ItemStack itemstack = new ItemStack(Api.World.GetItem(new AssetLocation(OutputItemId)), OutputAmount);
            if ( itemstack != null )
            {
                for ( int i = 0; i < inventory.Count; i++ )
                {
                    if ( i != SlotTablet && i != SlotUpgradeMaxEnergy1 && i != SlotUpgradeMaxEnergy2 )
                    {
                        inventory[i].Itemstack = null;
                        inventory[i].MarkDirty();
                    }
                }

                Vec3d posD = new Vec3d(Pos.X + 0.5f, Pos.Y + 1.5f, Pos.Z + 0.5f);
                CustomEntityItemSpawn(worldIn, itemstack, posD);
                this.NextIngredientInRecipe = ""; // Force it to reset to the next thing in the list: necessary because we have variable quantities when more than one crystal high tier
                worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 16, 0.25f);
                OutputItemId = null;
                OutputBlockId = null;
                string nextitemString = Regex.Replace(inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                RunThaumicFoundryStartItemBlockCreationProcess(nextitemString);
                MarkDirty(true);
            }
        }
        // Repeats the same steps for a recipe whose output is a block.
        if ( OutputBlockId != null && OutputBlockId != "" )
        {
            ItemStack itemstack = new ItemStack(Api.World.GetBlock(new AssetLocation(OutputBlockId)), OutputAmount);
            if ( itemstack != null )
            {
                for ( int i = 0; i < inventory.Count; i++ )
                {
                    if ( i != SlotTablet && i != SlotUpgradeMaxEnergy1 && i != SlotUpgradeMaxEnergy2 )
                    {
                        inventory[i].Itemstack = null;
                        inventory[i].MarkDirty();
                    }
                }

                Vec3d posD = new Vec3d(Pos.X + 0.5f, Pos.Y + 1.5f, Pos.Z + 0.5f);
                CustomEntityItemSpawn(worldIn, itemstack, posD);
                this.NextIngredientInRecipe = ""; // Force it to reset to the next thing in the list: necessary because we have variable quantities when more than one crystal high tier
                worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 16, 0.25f);
                OutputItemId = null;
                OutputBlockId = null;
                string nextitemString = Regex.Replace(inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                RunThaumicFoundryStartItemBlockCreationProcess(nextitemString);
                MarkDirty(true);
            }
        }
    }

    //---Custom
    public void RunThaumicFoundryStartItemBlockCreationProcess(string recipeIn)
    {
        // The recipe id must be a key of DravoLor.ThaumicFoundryRecipes, or the indexer throws.
        ThaumicFoundryRecipes myrecipe = DravoLor.ThaumicFoundryRecipes[recipeIn];

        OutputItemId = null;
        OutputBlockId = null;

        InputTotalTimeToCompleteRecipe = myrecipe.TotalTimeToCompleteRecipe;

        // The dictionaries are copied, so later changes to this entity's copies leave the shared
        // recipe unchanged.
        IngredientItems = new Dictionary<string, AssetLocation>(myrecipe.IngredientItems);
        IngredientAmounts = new Dictionary<string, int>(myrecipe.IngredientAmounts);

        // The optional dictionaries are replaced only when the recipe defines them; otherwise the
        // entity keeps whatever it held before.
        if ( myrecipe.OptionalIngredientItems != null )
        {
            OptionalIngredientItems = new Dictionary<string, AssetLocation>(myrecipe.OptionalIngredientItems);
        }
        if ( myrecipe.OptionalIngredientAmounts != null )
        {
            OptionalIngredientAmounts = new Dictionary<string, int>(myrecipe.OptionalIngredientAmounts);
        }

        RunestoneTierRecipe = myrecipe.RunestoneTier;
        OutputItemId = myrecipe.OutputItemId;
        OutputBlockId = myrecipe.OutputBlockId;
        OutputAmount = myrecipe.OutputAmount;
        ChargeCost = myrecipe.ChargeCost;

        // The recipe must have an ingredientslot1 entry; its code is the next ingredient until the
        // tick finds a different first key.
        NextIngredientInRecipe = IngredientItems[ESynthesisRecipeSlot.ingredientslot1.ToString()].ToString();
        MarkDirty(true);
    }

    //---Custom
    public String NextReagentInThaumicFoundryRecipe { get; set; }
    /// <summary>
    /// Working copies of the recipe's ingredients keyed by ESynthesisRecipeSlot names such as
    /// ingredientslot1, persisted through the testarray strings.
    /// </summary>
    public Dictionary<string, AssetLocation> IngredientItems { get; set; }
    public Dictionary<string, int> IngredientAmounts { get; set; }
    public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
    public Dictionary<string, int> OptionalIngredientAmounts { get; set; }
    /// <summary>
    /// Output as an asset location string; null or empty means that kind of output is absent.
    /// </summary>
    public string OutputItemId { get; set; }
    public string OutputBlockId { get; set; }
    public int OutputAmount { get; set; } = 0;
    public int ChargeCost { get; set; } = 0;
    /// <summary>
    /// Asset location string of the ingredient shown as next; it is set by the tick, the recipe
    /// start and the tree, and emptied after each craft.
    /// </summary>
    public String NextIngredientInRecipe { get; set; }
    public bool CraftingRecipePaused { get; set; } = false;

    //---Custom
    public void DropAllSynthesisInventoryContents(Boolean droptabletIn)
    {
        // Spawns and clears slots rangeMin to 10 inclusive at the portal top, offset 0.5, 1.5, 0.5
        // from the core corner. With droptabletIn false, slot 0 is skipped. Upgrade slots 11 and
        // 12 are never touched.
        Vec3d posD = this.Pos.ToVec3d();
        int rangeMin = 0;
        if ( droptabletIn == false )
        {
            rangeMin = 1;
        }
        for ( int i = rangeMin; i <= 10; i++ )
        {
            Vec3d posnudgeD = posD.AddCopy(0.5, 1.5, 0.5);//drops on top of the portal
            Api.World.SpawnItemEntity(inventory[i].Itemstack, posnudgeD, new Vec3d(0, 0, 0));
            inventory[i].Itemstack = null;
            inventory[i].MarkDirty();
        }
    }

    //---Custom
    private void DropAllInventoryContents()
    {
        // Spawns each of the 32 slots at the core's corner position with zero velocity, then
        // clears the slot and marks it dirty.
        Vec3d posD = this.Pos.ToVec3d();
        Vec3d posnudgeD = posD.AddCopy(0.5, 1.5, 0.5);
        for ( int i = 0; i < inventory.Count; i++ )
        {
            Api.World.SpawnItemEntity(inventory[i].Itemstack, new Vec3d(posD.X, posD.Y, posD.Z), new Vec3d(0, 0, 0));
            inventory[i].Itemstack = null;
            inventory[i].MarkDirty();
        }
    }

    //---Custom
    public void RunAddThaumicFoundryProtal(IWorldAccessor world, BlockPos pos, String powerstatusIn)
    {
        // Does nothing for idle; otherwise it works on the single position above the core, since
        // WalkBlocks with equal start and end visits one block.
        if ( powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()) )
        {
            return;
        }

        // Center of magical portals
        BlockPos nextstoneblockpos = pos.AddCopy(0, 1, 0);

        BlockAccess.Begin();

        // Turn the block above into the portalcore
        this.BlockAccess.WalkBlocks(nextstoneblockpos, nextstoneblockpos, delegate (Block block, int x, int y, int z) {
            // So we ignore any existing portalcores..
            if ( powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()) &&
                block.Code.Path.Contains("thaumicfoundryportal-" + EThaumicFoundryCorePowerStatus.idle.ToString()) )
            {
                return;
            }
            // A portal already showing the requested status is left as it is, so repeated calls do
            // not respawn it.
            if ( powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()) &&
                block.Code.Path.Contains("thaumicfoundryportal-" + EThaumicFoundryCorePowerStatus.synthesis.ToString()) )
            {
                return;
            }

            // ..and replace air blocks ..
            if ( block.Id == 0 )
            {
                // Air is replaced with the portal block for the status, built as
                // dravolor:thaumicfoundryportal- plus the status name. The new portal entity is
                // assembled by hand: its API, behaviours, an animatable behaviour, its position
                // and the core's position are all set before it is spawned, so the portal knows
                // its core.
                Block newblock = Api.World.GetBlock(new AssetLocation("dravolor:thaumicfoundryportal-" + powerstatusIn));

                this.BlockAccess.SetBlock(newblock.Id, new BlockPos(x, y, z));
                this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));

                BlockEntityStationThaumicFoundryPortalRM equippedblockentity = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationThaumicFoundryPortalRM.NAME) as BlockEntityStationThaumicFoundryPortalRM;

                equippedblockentity.Api = this.Api;
                equippedblockentity.CreateBehaviors(newblock, world);
                equippedblockentity.Behaviors.Add(new BEBehaviorAnimatable(equippedblockentity));
                equippedblockentity.Pos = new BlockPos(x, y, z);
                equippedblockentity.ThaumicFoundryCorePos = Pos.AsVec3i;

                this.BlockAccess.SpawnBlockEntity(equippedblockentity);
                this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
            }
            // ..and replace existing portal blocks with the new portal
            if ( block is BlockStationThaumicFoundryPortalRM )
            {
                // A portal with a different status first loses its old entity through the world
                // accessor, then gets the new block and a fresh entity; on the client its animator
                // is also initialised and started.
                Api.World.BlockAccessor.RemoveBlockEntity(new BlockPos(x, y, z));

                Block newblock = Api.World.GetBlock(new AssetLocation("dravolor:thaumicfoundryportal-" + powerstatusIn));

                this.BlockAccess.SetBlock(newblock.Id, new BlockPos(x, y, z));
                this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));

                BlockEntityStationThaumicFoundryPortalRM equippedblockentity = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationThaumicFoundryPortalRM.NAME) as BlockEntityStationThaumicFoundryPortalRM;

                equippedblockentity.Api = this.Api;
                equippedblockentity.CreateBehaviors(newblock, world);
                equippedblockentity.Behaviors.Add(new BEBehaviorAnimatable(equippedblockentity));
                equippedblockentity.Pos = new BlockPos(x, y, z);
                equippedblockentity.ThaumicFoundryCorePos = Pos.AsVec3i;
                if ( Api.World.Side.IsClient() )
                {
                    float nextRot = equippedblockentity.Block.Shape.rotateY;
                    equippedblockentity.animUtil?.InitializeAnimator("thaumicfoundrycore" + newblock.LastCodePart(), null, null, new Vec3f(0f, nextRot, 0)); //starts animation here!
                    equippedblockentity.AnimationActivate();
                }

                this.BlockAccess.SpawnBlockEntity(equippedblockentity);
                this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
            }
        });
        MarkDirty(true);
    }

    //---Custom
    public void RunRemoveThaumicFoundryPortal(IWorldAccessor world, BlockPos pos)
    {
        // Center of magical portals
        BlockPos nextstoneblockpos = pos.AddCopy(0, 1, 0);

        this.BlockAccess.Begin();

        this.BlockAccess.WalkBlocks(nextstoneblockpos, nextstoneblockpos, delegate (Block block, int x, int y, int z) {
            // If it is a portalcore remove the block and blockentity
            if ( block.Id == 0 || block is BlockStationThaumicFoundryPortalRM )
            {
                // The portal's own cleanup runs first, while its entity can still be reached
                // through the world accessor; then the block becomes air and the entity is
                // removed. Any other block at that position is left untouched.
                BlockEntityStationThaumicFoundryPortalRM portal = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityStationThaumicFoundryPortalRM;

                if ( portal != null )
                {
                    portal.AnimationDeactivate();
                    portal.OnBlockRemoved();
                }

                this.BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                this.BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z));
                this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
                this.BlockAccess.MarkBlockModified(new BlockPos(x, y, z));
            }
        });
        MarkDirty(true);
    }

    //---Custom
    public void RunCheckToSeeIfTooManyItemsWereConsumed()
    {
        // Client calls return at once. For each recipe ingredient whose key parses as
        // ESynthesisRecipeSlot, the matching slot is the enum value plus one. A slot holding more
        // than the recipe amount is cut down to that amount, and the surplus is dropped near the
        // core: 7 in the slot with 4 required leaves 4 and spawns 3.
        if ( Api.Side.IsClient() )
        {
            return;
        }

        if ( !inventory[SlotTablet].Empty )
        {
            string nextitemString = Regex.Replace(inventory[SlotTablet].Itemstack.Collectible.FirstCodePart(1), "-", "");
            ThaumicFoundryRecipes nextrecipe = DravoLor.ThaumicFoundryRecipes[nextitemString];

            foreach ( KeyValuePair<string, int> entry in nextrecipe.IngredientAmounts )
            {
                string nexttoolKey = entry.Key;
                int nextingredAmount = entry.Value;
                // Keys that are not slot names, and slots past the end of the inventory, are
                // skipped rather than failing.
                if ( !Enum.TryParse<ESynthesisRecipeSlot>(nexttoolKey, out ESynthesisRecipeSlot myCode) )
                {
                    continue;
                }

                int nextslotNo = (int) myCode + 1; // Move the number up 1: due to tablet shifting from 0 to 1, as we're using the 0 variable for the thaumicfoundrytablet output
                if ( !(nextslotNo < inventory.Count) )
                {
                    continue;
                }

                ItemSlot currentSlot = inventory[nextslotNo];
                if ( currentSlot.Empty )
                {
                    continue;
                }

                int currentSlotAmount = currentSlot.StackSize;
                if ( currentSlotAmount > nextingredAmount )
                {
                    int overflowamount = currentSlotAmount - nextingredAmount;
                    // The slot gets a new stack of the same block or item sized to the recipe
                    // amount; the surplus stack is then built from that new stack's block or item.
                    currentSlot.Itemstack = currentSlot.Itemstack.Class == EnumItemClass.Block ? new ItemStack(currentSlot.Itemstack.Block, nextingredAmount) : new ItemStack(currentSlot.Itemstack.Item, nextingredAmount);
                    currentSlot.MarkDirty();
                    Vec3d nextposition = Pos.AddCopy(0f, 1.5f, 0f).ToVec3d();
                    ItemStack overflowItemstack = currentSlot.Itemstack.Class == EnumItemClass.Block
                        ? new ItemStack(currentSlot.Itemstack.Block, overflowamount)
                        : new ItemStack(currentSlot.Itemstack.Item, overflowamount);

                    // The surplus appears 1.5 blocks back along X and 0.75 higher than the point
                    // 1.5 above the core, with no velocity.
                    Api.World.SpawnItemEntity(overflowItemstack, new Vec3d(nextposition.X - 1.5, nextposition.Y + 0.75, nextposition.Z + 0.5), new Vec3d(0, 0, 0));
                    MarkDirty(true);
                }
            }
        }
    }

    //---Custom
    public void CustomEntityItemSpawn(IWorldAccessor worldIn, ItemStack itemstackIn, Vec3d positionIn)
    {
        // Picks a random light colour, with each RGB channel from 150 to 199 and alpha from 220 to
        // 254, and converts it to HSV for the particle burst, which shows only on the client. On
        // the server, the stack is spawned as a motionless item entity.
        int r = 0;
        int g = 0;
        int b = 0;
        int alpha = 0;

        r = 150 + worldIn.Rand.Next(50);
        g = 150 + worldIn.Rand.Next(50);
        b = 150 + worldIn.Rand.Next(50);
        alpha = 220 + worldIn.Rand.Next(35);
        int[] hsvDays = ColorUtil.RgbToHsvInts(r, g, b);

        this.TrySpawnSphereSelectParticles(worldIn, 100, false, hsvDays[0], hsvDays[1], hsvDays[2], alpha, 0.5F);

        if ( worldIn.Side.IsServer() )
        {
            EntityItem itemEntity = new EntityItem();
            itemEntity.Code = GlobalConstants.EntityItemTypeCode;
            // Simulation range is three quarters of the default, cast to an int.
            itemEntity.SimulationRange = (int) (0.75f * GlobalConstants.DefaultSimulationRange);
            itemEntity.Itemstack = itemstackIn;
            itemEntity.Pos.SetPosWithDimension(positionIn);
            itemEntity.WatchedAttributes.SetBool("entityitem-ignoresynthesisportal_rm", true);//added to stop overlap issues
            itemEntity.WatchedAttributes.MarkPathDirty("entityitem-ignoresynthesisportal_rm");

            Vec3d motion = new Vec3d(0, 0, 0);
            itemEntity.Pos.Motion = motion; // For some reason it made them fall upwards with just itemEntity.Pos.Motion.Y = 0;
            // ServerPos copies Pos, so the server position and motion start out identical to the
            // client-facing ones.
            itemEntity.ServerPos.SetFrom(itemEntity.Pos);
            itemEntity.Slot.MarkDirty();

            worldIn.SpawnEntity(itemEntity);
        }
    }

    //---Custom
    private void TrySpawnSphereSelectParticles(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // Server calls return here, so the particles are purely client-side.
        if ( worldIn.Side.IsServer() )
        {
            return;
        }

        Vec3d blockPos = Pos.ToVec3d();

        int r = rIn;
        int g = gIn;
        int b = bIn;
        int a = aIn;

        AdvancedParticleProperties BasicParticles = new AdvancedParticleProperties
        {
            HsvaColor = new[]{
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new[]{
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
            },
            VelocityEvolve = new[]{
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            },
            Size = NatFloat.createUniform(0.25f, 0.13f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 200,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.25f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };


        BasicParticles.Quantity.avg = (float) 1.2f;

        BasicParticles.Velocity[0].avg = (float) (worldIn.Rand.NextDouble() - 0.5) / 4;//NE-and-SW

        BasicParticles.Velocity[1].avg = (float) (0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2;//heightwards

        BasicParticles.Velocity[2].avg = (float) (worldIn.Rand.NextDouble() - 0.5) / 4;//SE/NW

        BasicParticles.Velocity = new[]{
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
        };

        // Zero position variance makes each particle start exactly at basePos.
        BasicParticles.PosOffset[0].var = 0.0f;
        BasicParticles.PosOffset[1].var = 0.0f;
        BasicParticles.PosOffset[2].var = 0.0f;


        // The centre is offset 0.5, 1.5, 0.5 from the core corner, the same point where outputs
        // spawn; Add changes blockPos in place, and blockPos is a fresh copy here.
        Vec3d center = blockPos.Add(0.5, 1.5, 0.5);
        for ( int i = 0; i < maxloopIn; i++ )
        {

            Vec3d pos = center;
            // Each of the maxloopIn particles starts 0.25 blocks from the centre in a random
            // direction and is sent back toward the centre at a random speed between 0 and 200, so
            // the burst collapses inward.
            Vec3f dir = new Vec3f(
                (float) (worldIn.Rand.NextDouble() - 0.5),
                (float) (worldIn.Rand.NextDouble() - 0.5),
                (float) (worldIn.Rand.NextDouble() - 0.5)
            ).Normalize();

            float randdist = 0.25f;
            Vec3d spawnpos = pos.AddCopy(dir.X * randdist, dir.Y * randdist, dir.Z * randdist);


            BasicParticles.basePos.Set(spawnpos.X, spawnpos.Y, spawnpos.Z);

            Vec3f dirtopos = new Vec3f(
                (float) (pos.X - spawnpos.X),
                (float) (pos.Y - spawnpos.Y),
                (float) (pos.Z - spawnpos.Z)
            ).Normalize();


            float movementspeed = 200 * (float) (worldIn.Rand.NextDouble());
            Vec3f movement = dirtopos * movementspeed;

            BasicParticles.Velocity[0].avg = movement.X;
            BasicParticles.Velocity[1].avg = movement.Y;
            BasicParticles.Velocity[2].avg = movement.Z;

            // Terrain collision is off, so the surrounding blocks do not stop the particles.
            BasicParticles.TerrainCollision = false;
            worldIn.SpawnParticles(BasicParticles);
        }
    }
}
