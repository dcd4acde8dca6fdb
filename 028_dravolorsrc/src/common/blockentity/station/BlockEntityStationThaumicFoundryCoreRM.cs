/*
 * Runs a crafting station core that reads a recipe from a tablet in slot 0, raises a portal block
 * directly above itself, and pulls matching ingredients out of that portal's inventory into its
 * own ingredient slots, one item per tick. Slot changes drive RunChecksForTabletAndFuelSlots,
 * which switches between idle and synthesis, places or removes the portal and loads the recipe
 * into the shared Ingredient and Output fields. The tick handler consumes that state through
 * ProcessOneRecipeIngredient. When every ingredient count reaches zero,
 * RunThaumicFoundryCreateItem spends the charge, ejects the result and reloads the same recipe,
 * while upgrade items in slots 11 and 12 raise the charge cap.
 */
namespace dravolor.src.common.blockentity.station;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using System.Text;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Runtime.Intrinsics.X86;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using dravolor.src.system;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.common.block.station;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

/// <summary>
/// Extends BlockEntityDisplay so the tablet and upgrade stacks are drawn on the block through
/// genTransformationMatrices, and implements IRotatable so schematic rotation adjusts MeshAngleRad.
/// Inventory layout used throughout: slot 0 holds the tablet, ingredient slots start at index 1
/// (recipe slot enum value plus one), and slots 11 and 12 hold charge upgrades.
/// </summary>
public class BlockEntityStationThaumicFoundryCoreRM : BlockEntityDisplay, IRotatable
{
    protected ModSystemRifts RiftSys;
    protected ICachingBlockAccessor BlockAccess;//required to access blocks outside the likely chunk bounderies
    /// <summary>
    /// Particle helper whose entity particles are set up in Initialize.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
    /// <summary>
    /// Shelf-style rendering state: type and material come from the placing item stack and are
    /// saved in the tree, while mesh and mat are built only on the client by initShelf.
    /// </summary>
    private MeshData mesh;
    private string type;
    private string material;
    private float[] mat;

    //=== INVENTORY START ===
    public InventoryGeneric inventory;
    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "StationThaumicFoundryContents";

    /// <summary>
    /// Evaluates to null when the block has no animatable behaviour, so every caller goes through
    /// the null-conditional operator.
    /// </summary>
    private BlockEntityAnimationUtil animUtil { get => GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
    public virtual string DialogTitle => Lang.Get("dravolor:ThaumicFoundry");

    /// <summary>
    /// Prefix of the inventory ID; Initialize appends the block coordinates so that each core gets
    /// a distinct inventory ID.
    /// </summary>
    protected string ThaumicFoundryCoreInventoryIDTextOnly => "blockentity-thaumicfoundry-coreinventoryid_rm";
    /// <summary>
    /// Latch for the synthesis state: RunChecksForTabletAndFuelSlots loads a recipe and places the
    /// portal only while this is false. Repeated slot updates with the tablet still in place
    /// therefore do not reload the recipe and reset its progress.
    /// </summary>
    public bool ReadyToCraftItems { get; set; }
    /// <summary>
    /// Holds the name of an EThaumicFoundryCorePowerStatus value (idle or synthesis) as a string,
    /// and every check compares it against the enum's ToString() result.
    /// </summary>
    public string PowerStatus { get; set; }
    /// <summary>
    /// Yaw of the block mesh in radians, read by initShelf and genTransformationMatrices and
    /// changed by OnTransformed.
    /// </summary>
    public float MeshAngleRad { get; set; }
    public float InputTotalTimeToCompleteRecipe { get; set; }
    public int RunestoneTierRecipe { get; set; }
    public float ProcessingTimeCurrent { get; set; }
    public float ProcessingTimeMax { get; set; }
    /// <summary>
    /// Charge available for crafting; each finished craft subtracts ChargeCost. The tick handler
    /// takes no ingredient while ChargeCost is above this value, so a craft reached through it
    /// never drives the charge below zero.
    /// </summary>
    public int CurrentStoredCharge { get; set; }
    /// <summary>
    /// Cap bonus from the item in slot 11, set by OnSlotModified to 5, 15 or 45 depending on the
    /// item code and to 0 otherwise.
    /// </summary>
    public int UpgradeMaxStoredChargeSlot1 { get; set; }
    public int UpgradeMaxStoredChargeSlot2 { get; set; }
    public int BaseMaxStoredCharge { get; set; }
    /// <summary>
    /// Recomputed as BaseMaxStoredCharge plus both upgrade bonuses in Initialize and
    /// OnSlotModified; the value read from the tree holds only until one of those runs.
    /// </summary>
    public int TotalMaxStoredCharge { get; set; }
    public string NextReagentInThaumicFoundryRecipe { get; set; }

    //recipe ingredient shopping list items
    public int MaxSlots { get; set; }
    //recipe ingredient shopping list items
    public int[] UsableSlots
    {
        get
        {
            // Builds a new array holding 0 to MaxSlots - 1 on every read, e.g. 0 to 31 for
            // MaxSlots 32, so loops read it once into a local as initShelf does.
            int[] a = new int[MaxSlots];
            for (int i = 0; i < MaxSlots; i++) { a[i] = i; }
            return a;
        }
    }
    /// <summary>
    /// Remaining ingredients of the active recipe, keyed by ESynthesisRecipeSlot name. Both
    /// dictionaries are copies of the registry recipe, and ReduceRecipeIngredientAmount removes a
    /// key from both once its count hits zero, so an empty IngredientItems means every ingredient
    /// has been supplied.
    /// </summary>
    public Dictionary<string, AssetLocation> IngredientItems { get; set; }
    public Dictionary<string, int> IngredientAmounts { get; set; }
    public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
    public Dictionary<string, int> OptionalIngredientAmounts { get; set; }
    /// <summary>
    /// The item and block result IDs are checked separately; a null or empty ID skips that kind of
    /// output both in RunThaumicFoundryCreateItem and in the tooltip.
    /// </summary>
    public string OutputItemId { get; set; }
    public string OutputBlockId { get; set; }
    public int OutputAmount { get; set; }
    public int ChargeCost { get; set; }
    /// <summary>
    /// Code of the ingredient the portal accepts next, either as domain:path or as a wildcard code.
    /// Only portal items that match it are taken, and an empty string matches nothing.
    /// </summary>
    public string NextIngredientInRecipe { get; set; }
    public bool CraftingRecipePaused { get; set; }

    public static string NAME { get; } = "BlockEntityStationThaumicFoundryCoreRM";

    /// <summary>
    /// Fixed inventory indices. The tablet slot is also read as Inventory[0] elsewhere, and the two
    /// upgrade slots are skipped whenever the ingredient slots are cleared after a craft.
    /// </summary>
    public int SlotTablet = 0;

    public int SlotUpgradeMaxEnergy1 = 11;

    public int SlotUpgradeMaxEnergy2 = 12;

    public float GetModelOffsetX = 0.06f;
    public float GetModelOffsetZ = 0.02f;
    public float GetModelOffsetY = 0.46f;

    /// <summary>
    /// MaxSlots must be set before the inventory is built because it sizes the InventoryGeneric.
    /// The slot factory gives index 0 the tablet slot type and every other index a plain ItemSlot.
    /// </summary>
    public BlockEntityStationThaumicFoundryCoreRM() : base()
    {
        MaxSlots = 32;

        //normal inventory start
        inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
        {
            if (id == SlotTablet)
            {
                return new ItemSlotThaumicFoundryCoreTablet(self);
            }

            return new ItemSlot(self);
        });
        // Every slot change, including placing or taking a tablet or upgrade, runs OnSlotModified
        // and through it the status and portal checks.
        inventory.SlotModified += OnSlotModified;
        inventory.OnInventoryClosed += OnInventoryClosed;
        inventory.OnInventoryOpened += OnInvOpened;
    }
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        inventory.Pos = Pos;
        // The inventory ID joins the prefix and the coordinates, e.g. a core at 100, 64, -20 gets
        // "blockentity-thaumicfoundry-coreinventoryid_rm-100/64/-20".
        inventory.LateInitialize(ThaumicFoundryCoreInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);

        // A newly placed core has no saved status, so it starts idle; FromTreeAttributes supplies
        // the status for a loaded core.
        if (PowerStatus == null)
        {
            PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
        }

        // A single caching accessor serves all portal placement and removal walks, and
        // OnBlockRemoved disposes it.
        BlockAccess = api.World.GetCachingBlockAccessor(false, false);
        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();

        if (api.World.Side.IsClient())
        {
            // The animator key is built from the block's last code part and rotated by the shape's
            // Y rotation, so each facing variant gets its own animation.
            float MeshAngle = Block.Shape.rotateY;
            animUtil?.InitializeAnimator("thaumicfoundrycore" + Block.LastCodePart(), null, null, new Vec3f(0f, MeshAngle, 0f));
        }

        // The ingredient check runs every 500 ms on both sides. ProcessOneRecipeIngredient returns
        // at once on the client, so only the server actually moves items.
        RegisterGameTickListener(OnGameTickCheckRecipeIngredientsInPortal, 500, 250);
        // Aligns status and portal with the current tablet when the block loads; on the client the
        // call does nothing because the method only acts on the server.
        RunChecksForTabletAndFuelSlots(api.World, Pos);

        //start particle covers
        ParticleSystem.InitEntityParticles();
        //end particle covers

        if ((mesh == null) && (type != null))
        {
            // The mesh is built here only when an earlier FromTreeAttributes call could not build
            // it because Api was not set yet.
            initShelf();
        }

        //items checks
        BaseMaxStoredCharge = 10;
        // The cap is rebuilt from the base and the upgrade bonuses loaded from the tree, e.g. 10 +
        // 15 + 0 = 25 with one artifact core installed.
        TotalMaxStoredCharge = BaseMaxStoredCharge + UpgradeMaxStoredChargeSlot1 + UpgradeMaxStoredChargeSlot2;
    }

    //blockentityshelf
    private void initShelf()
    {
        // Returns early without Api, a type or the matching block class, e.g. when called before
        // Initialize has set Api; Initialize then calls it again.
        if (Api == null || type == null || Block is not BlockStationThaumicFoundryCoreRM) return;

        if (Api.Side == EnumAppSide.Client)
        {
            mesh = (Block as BlockStationThaumicFoundryCoreRM).GetOrCreateMesh(type, material, null);

            // Rotates the mesh by MeshAngleRad about the block centre: translate to (0.5, 0.5,
            // 0.5), rotate, translate back, so the model turns in place instead of swinging around
            // the block corner.
            mat = Matrixf.Create().Translate(0.5f, 0.5f, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, -0.5f, -0.5f).Values;
        }

        var usableSlots = UsableSlots;
        // A slot whose index is not in UsableSlots gets a stack limit of 0 and cannot hold items;
        // while MaxSlots equals the inventory size, no index falls outside.
        for (int i = 0; i < Inventory.Count; i++)
        {
            if (!usableSlots.Contains(i))
            {
                Inventory[i].MaxSlotStackSize = 0;
                continue;   // Not even client side mesh tesselation is needed
            }
        }
    }

    /// <summary>
    /// Builds the hover text. Players without the magic-unlocked watched attribute see a single
    /// line; everyone else gets the status, portal hints, charge figures, recipe details during
    /// synthesis and a label for the slot under the cursor.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        //custom tooltip start
        if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            return;
        }

        // Three variants with one, two and three trailing dots; the status line below picks one
        // per second of world time.
        String[] CoreStatusArray = {
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + ".",
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + "..",
                Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-unknown") + "...",
            };

        if (PowerStatus.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()))
        {
            CoreStatusArray = new string[]
            {
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + ".",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + "..",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-idle") + "...",
            };
        }
        if (PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()))
        {
            CoreStatusArray = new string[]
            {
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + ".",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + "..",
                    Lang.Get("dravolor:tooltip-block-thaumicfoundry-status-synthesis") + "...",
            };
        }

        dsc.AppendLine("================================");
        // Whole seconds of world time modulo 3 animate the dots: at 7500 ms, 7500 / 1000 = 7.5
        // truncates to 7, 7 % 3 = 1, so the two-dot variant shows.
        dsc.AppendLine(CoreStatusArray[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);

        if (Inventory[SlotTablet].Empty == true)
        {
            // Air or a portal block above counts as free space for the portal. Any other block
            // there stops synthesis, and the player is told to remove it, matching the check in
            // RunChecksForTabletAndFuelSlots.
            if (forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Id == 0 || forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-"))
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
            if (forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Id == 0 || forPlayer.Entity.Api.World.BlockAccessor.GetBlock(Pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-synthesisisactive"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-removeblockabove"));
            }
        }
        dsc.AppendLine("================================");
        // Charge is shown as current over cap, e.g. 12/60.
        dsc.AppendLine(Lang.Get("Total stored charge: <font color=\"#99c9f9\">{0}/{1}</font>", (CurrentStoredCharge), (TotalMaxStoredCharge)));
        dsc.AppendLine(Lang.Get("Recipe charge cost: <font color=\"#99c9f9\">{0}</font>", (ChargeCost)));
        dsc.AppendLine("================================");

        if (PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()))
        {
            if (NextIngredientInRecipe != null)
            {

                // The item name is resolved first, and a block name overwrites it when both IDs
                // are set. With neither, the placeholder text stays.
                if (!Inventory[0].Empty)
                {
                    string tooltipRecipeItem = "Invalid object";

                    if (OutputItemId != null && OutputItemId != "")
                    {
                        ItemStack output = new ItemStack(Api.World.GetItem(new AssetLocation(OutputItemId)), OutputAmount);
                        tooltipRecipeItem = output.GetName();
                    }

                    if (OutputBlockId != null && OutputBlockId != "")
                    {
                        ItemStack output = new ItemStack(Api.World.GetBlock(new AssetLocation(OutputBlockId)), OutputAmount);
                        tooltipRecipeItem = output.GetName();
                    }
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-recipe") + "<font color=\"#99c9f9\"> " + tooltipRecipeItem + " x" + OutputAmount + "</font>");
                    dsc.AppendLine("================================");
                }

                // Sneaking lists the whole recipe from the registry with its full amounts, not
                // what is still missing. Otherwise only the next expected ingredient is shown.
                if (forPlayer.Entity.Controls.Sneak)
                {
                    if (!Inventory[SlotTablet].Empty)
                    {
                        // The recipe key is the part at index 1 of the tablet's dash-separated
                        // code path, e.g. a path "a-b-c" gives "b". The same key derivation is
                        // used wherever the recipe is read.
                        string replaceString = Regex.Replace(Inventory[0].Itemstack.Collectible.FirstCodePart(1), "-", "");

                        ThaumicFoundryRecipes thaumicFoundryRecipes = DravoLor.ThaumicFoundryRecipes[replaceString];

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-ingredientlist"));
                        // Iterating the enum keeps the list in recipe slot order, whatever order
                        // the dictionary holds its keys in.
                        foreach (ESynthesisRecipeSlot eSynthesisRecipeSlot in (ESynthesisRecipeSlot[])Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                        {

                            if (thaumicFoundryRecipes != null && thaumicFoundryRecipes.IngredientItems.ContainsKey(eSynthesisRecipeSlot.ToString()) == true)
                            {
                                AssetLocation ingredientLocation = thaumicFoundryRecipes.IngredientItems[eSynthesisRecipeSlot.ToString()];
                                int ingredientAmount = thaumicFoundryRecipes.IngredientAmounts[eSynthesisRecipeSlot.ToString()];

                                //Check for any generic tiered item needed - item tier
                                if (ingredientLocation.ToString().Equals("dravolor:wildcard-essenceashtier1"))
                                {
                                    // Wildcard codes get a translated generic label with the
                                    // amount. The item and block lookups further down add a line
                                    // only for codes that resolve in the world.
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", new object[] { "1" }) + " x" + ingredientAmount + "</font>");
                                }

                                //Check for any generic elemental crystal needed
                                if (ingredientLocation.ToString().Equals("dravolor:wildcard-elementalcrystalssmall"))
                                {
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + " x" + ingredientAmount + "</font>");
                                }
                                //Check for any generic elemental crystal needed
                                if (ingredientLocation.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium"))
                                {
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + " x" + ingredientAmount + "</font>");
                                }
                                //Check for any generic elemental crystal overload needed
                                if (ingredientLocation.ToString().Equals("dravolor:wildcard-elementalcrystalslarge"))
                                {
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + " x" + ingredientAmount + "</font>");
                                }

                                // A code can resolve as an item and as a block, and each lookup
                                // that succeeds adds its own line; the printed stack size is
                                // simply ingredientAmount.
                                if (Api.World.GetItem(ingredientLocation) != null)
                                {
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetItem(ingredientLocation), ingredientAmount).GetName() + " x" + new ItemStack(Api.World.GetItem(ingredientLocation), ingredientAmount).StackSize + "</font>");
                                }

                                if (Api.World.GetBlock(ingredientLocation) != null)
                                {
                                    dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetBlock(ingredientLocation), ingredientAmount).GetName() + " x" + new ItemStack(Api.World.GetBlock(ingredientLocation), ingredientAmount).StackSize + "</font>");
                                }
                            }
                        }
                    }

                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-nextingredient"));
                    // Same wildcard labels as the full list, but without amounts, because only the
                    // single next item is described.
                    if (NextIngredientInRecipe != null && NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-essenceashtier1"))
                    {
                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", new object[] { "1" }) + "</font>");
                    }
                    else if (NextIngredientInRecipe != null && NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalssmall"))
                    {
                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + "</font>");
                    }
                    else if (NextIngredientInRecipe != null && NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium"))
                    {
                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + "</font>");
                    }
                    else if (NextIngredientInRecipe != null && NextIngredientInRecipe.ToString().Equals("dravolor:wildcard-elementalcrystalslarge"))
                    {
                        dsc.AppendLine("    <font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + "</font>");
                    }
                    else
                    {
                        if (Api.World.GetItem(new AssetLocation(NextIngredientInRecipe)) != null)
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetItem(new AssetLocation(NextIngredientInRecipe)), 1).GetName() + "</font>");
                        }
                        if (Api.World.GetBlock(new AssetLocation(NextIngredientInRecipe)) != null)
                        {
                            dsc.AppendLine("    <font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetBlock(new AssetLocation(NextIngredientInRecipe)), 1).GetName() + "</font>");
                        }
                    }
                }
            }

            dsc.AppendLine("================================");

            // Mirrors the tick handler's guard: while ChargeCost exceeds CurrentStoredCharge, no
            // ingredient is taken from the portal.
            if (ChargeCost > CurrentStoredCharge)
            {
                dsc.AppendLine("<font color=\"#ff8484\">Crafting paused, insufficient charge.</font>");
                dsc.AppendLine("================================");
            }
        }
        //custom tooltip end

        int selIndex = forPlayer.CurrentBlockSelection.SelectionBoxIndex - 3;

        // Selection boxes are offset by 3 from inventory indices, so box 3 is the tablet slot and
        // boxes 14 and 15 are upgrade slots 11 and 12.
        if (selIndex == SlotTablet)
        {
            dsc.AppendLine(" ");
            dsc.AppendLine("<font color=\"#DEB887\">Tablet Slot</font>");
        }
        if (selIndex == SlotUpgradeMaxEnergy1)
        {
            dsc.AppendLine(" ");
            dsc.AppendLine("<font color=\"#DEB887\">Upgrade Slot</font>");
        }
        if (selIndex == SlotUpgradeMaxEnergy2)
        {
            dsc.AppendLine(" ");
            dsc.AppendLine("<font color=\"#DEB887\">Upgrade Slot</font>");
        }
    }

    //blockentityshelf
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The base class loads the display data first. The keys read below must match those
        // written by ToTreeAttributes.
        base.FromTreeAttributes(tree, worldForResolving);

        ////blockentityshelf
        type = tree.GetString("type");
        material = tree.GetString("material");

        MeshAngleRad = tree.GetFloat("meshAngleRad");

        // Missing bonuses read as 0, so a tree without them yields only the base cap once the cap
        // is recomputed.
        UpgradeMaxStoredChargeSlot1 = tree.GetInt("upgradestoredchargeslot1", 0);
        UpgradeMaxStoredChargeSlot2 = tree.GetInt("upgradestoredchargeslot2", 0);

        CurrentStoredCharge = tree.GetInt("blockentity-thaumicfoundry-currentstoredcharge_rm");
        TotalMaxStoredCharge = tree.GetInt("blockentity-thaumicfoundry-maxstoredcharge_rm");

        ReadyToCraftItems = tree.GetBool("blockentity-thaumicfoundry-readytocraft_rm", false);

        // A missing status falls back to idle.
        PowerStatus = tree.GetString("blockentity-station-powerstatus_rm", EThaumicFoundryCorePowerStatus.idle.ToString());

        //coreinventories
        Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

        //fix bugged item lookup with moving items from above ItemSlot
        if (Api != null)
        {
            // Resolving the loaded stacks against the world registry needs Api, so a load that
            // happens before Initialize skips this step.
            Inventory.AfterBlocksLoaded(Api.World);
        }

        RunestoneTierRecipe = tree.GetInt("blockentity-thaumicfoundry-runestonetier-recipe_rm");
        CraftingRecipePaused = tree.GetBool("blockentity-thaumicfoundry-craftingrecipepaused_rm", false);
        // A missing next ingredient loads as an empty string, which matches no portal item.
        NextIngredientInRecipe = tree.GetString("blockentity-thaumicfoundry-nextingredient_rm", "");

        OutputItemId = tree.GetString("blockentity-thaumicfoundry-outputitemid_rm", null);
        OutputBlockId = tree.GetString("blockentity-thaumicfoundry-outputblockid_rm", null);
        OutputAmount = tree.GetInt("blockentity-thaumicfoundry-outputamount_rm");
        ChargeCost = tree.GetInt("blockentity-thaumicfoundry-chargecost_rm");

        // The remaining-ingredient dictionaries are restored only while they are null, so later
        // tree updates leave the in-memory counts alone. Keys and values are stored as parallel
        // comma-joined strings and zipped back pairwise, e.g. keys "k1,k2" with amounts "2,1"
        // rebuild {k1: 2, k2: 1}.
        if (IngredientItems == null)
        {
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();
            if (tree.GetString("testarray1key", null) != null && tree.GetString("testarray1value", null) != null)
            {
                keyList = tree.GetString("testarray1key", null).Split(',').ToList();
                valueList = tree.GetString("testarray1value", null).Split(',').ToList();
                IngredientItems = keyList.Zip(valueList, (k, v) => new { Key = k, Value = new AssetLocation(v) }).ToDictionary(x => x.Key, x => x.Value);
            }
        }
        if (IngredientAmounts == null)
        {
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();
            if (tree.GetString("testarray2key", null) != null && tree.GetString("testarray2value", null) != null)
            {
                keyList = tree.GetString("testarray2key", null).Split(',').ToList();
                valueList = tree.GetString("testarray2value", null).Split(',').ToList();
                IngredientAmounts = keyList.Zip(valueList, (k, v) => new { Key = k, Value = int.Parse(v) }).ToDictionary(x => x.Key, x => x.Value);
            }
        }

        // Rebuilt on every load so the mesh follows the saved type, material and angle; it returns
        // early until Api is set.
        initShelf();

        // On the client the block is redrawn so the loaded tablet and upgrade stacks appear at
        // once.
        if (Api != null && Api.Side == EnumAppSide.Client)
        {
            MarkDirty(true);
            updateMeshes();
        }
    }

    //blockentityshelf
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        // Writes the same keys FromTreeAttributes reads. Any key renamed on one side must change
        // on the other side as well.
        base.ToTreeAttributes(tree);

        ////blockentityshelf
        tree.SetString("type", type);
        tree.SetString("material", material);

        tree.SetFloat("meshAngleRad", MeshAngleRad);

        tree.SetInt("upgradestoredchargeslot1", UpgradeMaxStoredChargeSlot1);
        tree.SetInt("upgradestoredchargeslot2", UpgradeMaxStoredChargeSlot2);

        tree.SetInt("blockentity-thaumicfoundry-currentstoredcharge_rm", CurrentStoredCharge);
        // The cap is saved too, although Initialize and OnSlotModified recompute it.
        tree.SetInt("blockentity-thaumicfoundry-maxstoredcharge_rm", TotalMaxStoredCharge);

        tree.SetString("blockentity-station-powerstatus_rm", PowerStatus);
        tree.SetBool("blockentity-thaumicfoundry-readytocraft_rm", ReadyToCraftItems);

        //coreinventories
        ITreeAttribute invTree = new TreeAttribute();
        Inventory.ToTreeAttributes(invTree);
        tree["inventory"] = invTree;

        tree.SetInt("blockentity-thaumicfoundry-runestonetier-recipe_rm", RunestoneTierRecipe);
        tree.SetBool("blockentity-thaumicfoundry-craftingrecipepaused_rm", CraftingRecipePaused);
        // A null value is not written, so on load the reader's empty-string default applies.
        if (NextIngredientInRecipe != null)
        {
            tree.SetString("blockentity-thaumicfoundry-nextingredient_rm", NextIngredientInRecipe);
        }

        tree.SetString("blockentity-thaumicfoundry-outputitemid_rm", OutputItemId);
        tree.SetString("blockentity-thaumicfoundry-outputblockid_rm", OutputBlockId);
        tree.SetInt("blockentity-thaumicfoundry-outputamount_rm", OutputAmount);
        tree.SetInt("blockentity-thaumicfoundry-chargecost_rm", ChargeCost);

        // The ingredient dictionaries are written only while a tablet is present and its recipe
        // key exists in the registry. Each dictionary becomes a key string and a value string
        // joined by commas, with the trailing comma trimmed, e.g. {k1: 2, k2: 1} gives "k1,k2" and
        // "2,1".
        if (IngredientItems != null && IngredientAmounts != null && Inventory[0].Empty != true)
        {
            string stringKeyOne = "";
            string stringValueOne = "";
            string stringKeyTwo = "";
            string stringValueTwo = "";

            string replaceString = Regex.Replace(Inventory[0].Itemstack.Collectible.FirstCodePart(1), "-", "");

            if (DravoLor.ThaumicFoundryRecipes.ContainsKey(replaceString))
            {
                ThaumicFoundryRecipes thaumicFoundryRecipes = DravoLor.ThaumicFoundryRecipes[replaceString];

                foreach (KeyValuePair<string, AssetLocation> pair in IngredientItems)
                {
                    stringKeyOne = stringKeyOne + pair.Key + ",";
                    stringValueOne = stringValueOne + pair.Value + ",";
                }

                foreach (KeyValuePair<string, int> pair in IngredientAmounts)
                {
                    stringKeyTwo = stringKeyTwo + pair.Key + ",";
                    stringValueTwo = stringValueTwo + pair.Value + ",";
                }

                stringKeyOne = stringKeyOne.TrimEnd(',');
                stringValueOne = stringValueOne.TrimEnd(',');
                stringKeyTwo = stringKeyTwo.TrimEnd(',');
                stringValueTwo = stringValueTwo.TrimEnd(',');

                tree.SetString("testarray1key", stringKeyOne);
                tree.SetString("testarray1value", stringValueOne);
                tree.SetString("testarray2key", stringKeyTwo);
                tree.SetString("testarray2value", stringValueTwo);
            }
        }
    }

    private void OnInvOpened(IPlayer player)
    {

    }

    /// <summary>
    /// Redraws the displayed stacks and marks the chunk modified so the closed inventory's changes
    /// are saved with it.
    /// </summary>
    private void OnInventoryClosed(IPlayer player)
    {
        //update on inv close section
        //blockentityshelf

        updateMeshes();

        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    /// <summary>
    /// Runs on every slot change. It re-evaluates tablet and portal state first, then recomputes
    /// the bonus of a changed upgrade slot from substrings of the item code: ritual mage candle 5,
    /// artifact core 15, a non-inert lantern mana torch 45, anything else 0.
    /// </summary>
    private void OnSlotModified(int slot)
    {
        RunChecksForTabletAndFuelSlots(Api.World, Pos);

        if (slot.Equals(SlotUpgradeMaxEnergy1))
        {
            if (Inventory[slot].Empty == true)
            {
                UpgradeMaxStoredChargeSlot1 = 0;
            }
            if (Inventory[slot].Empty == false)
            {
                // The checks run in order, so a code that matches several patterns gets the value
                // of the first match.
                if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("magecandle-ritual-"))
                {
                    UpgradeMaxStoredChargeSlot1 = 5;
                }
                else if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("artifactcore-"))
                {
                    UpgradeMaxStoredChargeSlot1 = 15;
                }
                else if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("manatorch-") && Inventory[slot].Itemstack.Collectible.Code.Path.Contains("-lantern-") && !Inventory[slot].Itemstack.Collectible.Code.Path.Contains("-inert-"))
                {
                    UpgradeMaxStoredChargeSlot1 = 45;
                }
                else
                {
                    UpgradeMaxStoredChargeSlot1 = 0;
                }
            }
        }
        if (slot.Equals(SlotUpgradeMaxEnergy2))
        {
            if (Inventory[slot].Empty == true)
            {
                UpgradeMaxStoredChargeSlot2 = 0;
            }
            if (Inventory[slot].Empty == false)
            {
                if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("magecandle-ritual-"))
                {
                    UpgradeMaxStoredChargeSlot2 = 5;
                }
                else if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("artifactcore-"))
                {
                    UpgradeMaxStoredChargeSlot2 = 15;
                }
                else if (Inventory[slot].Itemstack.Collectible.Code.Path.Contains("manatorch-") && Inventory[slot].Itemstack.Collectible.Code.Path.Contains("-lantern-") && !Inventory[slot].Itemstack.Collectible.Code.Path.Contains("-inert-"))
                {
                    UpgradeMaxStoredChargeSlot2 = 45;
                }
                else
                {
                    UpgradeMaxStoredChargeSlot2 = 0;
                }
            }
        }
        //items checks
        TotalMaxStoredCharge = BaseMaxStoredCharge + UpgradeMaxStoredChargeSlot1 + UpgradeMaxStoredChargeSlot2;

        // The cap is 10 plus both bonuses, e.g. 10 + 45 + 45 = 100 with two lanterns. Block is
        // then read again from the world before syncing.
        Block = Api.World.BlockAccessor.GetBlock(Pos);
        // The redraw flag is passed as true only when this runs on the server.
        MarkDirty(Api.Side == EnumAppSide.Server);
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    public int getInventoryStackLimit()
    {
        return 64;
    }

    /// <summary>
    /// Handles a right click on the core. Locked players get a message and nothing else. An empty
    /// hand takes from the selected slot, and a held tablet or upgrade, recognised by collectible
    /// attributes, goes into the selected slot with its place sound or the generic build sound. The
    /// return value says whether the click was used.
    /// </summary>
    internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        //custom playercheck
        if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            // The message goes out only when this runs on the client, as SendPlayerMessage shows.
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }

        ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        CollectibleObject contentsObj = hotbarSlot.Itemstack?.Collectible;

        // Attribute flags on the held collectible decide the placement path, and the tablet flag
        // is checked before the upgrade flag.
        bool shelvableTablet = contentsObj?.Attributes != null && contentsObj.Attributes["tabletshelveable"].AsBool(false);
        bool shelvableUpgrade1 = contentsObj?.Attributes != null && contentsObj.Attributes["thaumicfoundryupgradeshelveable1"].AsBool(false);

        if (hotbarSlot.Empty == true)
        {
            return TryTake(byPlayer, blockSel);
        }

        if (shelvableTablet)
        {
            if ((shelvableTablet) == false)
            {
                return false;
            }
            AssetLocation sound = hotbarSlot.Itemstack?.Block?.Sounds?.Place?.Location;

            if (this.TryPutTablet(hotbarSlot, blockSel, byPlayer))
            {
                Api.World.PlaySoundAt((sound != null ? sound : new AssetLocation("sounds/player/build")), byPlayer.Entity, byPlayer,
                        true, 8);
                return true;
            }
        }
        else if (shelvableUpgrade1)
        {
            if ((shelvableUpgrade1) == false)
            {
                return false;
            }
            AssetLocation sound = hotbarSlot.Itemstack?.Block?.Sounds?.Place?.Location;

            if (this.TryPutUpgrade1(hotbarSlot, blockSel, byPlayer))
            {
                Api.World.PlaySoundAt((sound != null ? sound : new AssetLocation("sounds/player/build")), byPlayer.Entity, byPlayer,
                        true, 8);
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Places one tablet, and only when the selection maps to slot 0 and that slot is empty. The
    /// move fires OnSlotModified, which starts synthesis, and the result is true only if an item
    /// actually moved.
    /// </summary>
    private bool TryPutTablet(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        int selIndex = blockSel.SelectionBoxIndex - 3;
        if (selIndex != SlotTablet) return false;

        if (!UsableSlots.Contains(selIndex)) return false;

        for (int i = 0; i < Inventory.Count; i++)
        {
            int index = selIndex;

            if (Inventory[index].Empty)
            {
                //blockentityshelf
                if (player.Entity.RightHandItemSlot.Empty == false && player.Entity.RightHandItemSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                {
                    {
                        updateMeshes();
                        MarkDirty(true);
                    }
                }
                //blockentityshelf
                int moved = slot.TryPutInto(Api.World, Inventory[index], 1);

                updateMeshes();
                MarkDirty(true);

                return moved > 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Accepts either upgrade slot, chosen by the selection box, e.g. box 15 maps to slot 12. An
    /// occupied slot refuses the item.
    /// </summary>
    private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        int selIndex = blockSel.SelectionBoxIndex - 3;

        if (selIndex != SlotUpgradeMaxEnergy1 && selIndex != SlotUpgradeMaxEnergy2) return false;

        if (!UsableSlots.Contains(selIndex)) return false;

        int index = selIndex;

        if (Inventory[index].Empty)
        {
            //blockentityshelf
            updateMeshes();
            MarkDirty(true);
            //blockentityshelf

            int moved = slot.TryPutInto(Api.World, Inventory[index], 1);

            //blockentityshelf
            updateMeshes();
            MarkDirty(true);

            return moved > 0;
        }
        return false;
    }

    /// <summary>
    /// Takes one item from the tablet or an upgrade slot into the player's inventory. Any other
    /// selection returns false.
    /// </summary>
    private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        int selIndex = blockSel.SelectionBoxIndex - 3;

        if (selIndex != SlotTablet && selIndex != SlotUpgradeMaxEnergy1 && selIndex != SlotUpgradeMaxEnergy2) return false;

        if (Inventory[selIndex].Empty != true)
        {
            ItemStack stack = Inventory[selIndex].TakeOut(1);

            // TryGiveItemstack leaves in stack whatever the player could not take, and that
            // remainder is dropped near the player.
            if (byPlayer.InventoryManager.TryGiveItemstack(stack))
            {
                AssetLocation sound = stack.Block?.Sounds?.Place.Location;
                Api.World.PlaySoundAt(sound != null ? sound : new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 8);
            }

            if (stack.StackSize > 0)
            {
                Api.World.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5), null);
            }

            //blockentityshelf
            updateMeshes();
            MarkDirty(true);


            // Taking the tablet also throws out what was already consumed into slots 1 to 10, so
            // the progress comes back as items. The slot change then returns the core to idle and
            // removes the portal.
            if (selIndex == SlotTablet)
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

    //blockentityshelf
    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        // Type and material come from the placed stack's attributes. A placement without a stack
        // leaves them null, and initShelf then returns early.
        base.OnBlockPlaced(byItemStack);
        type = byItemStack?.Attributes.GetString("type");
        material = byItemStack?.Attributes.GetString("material");
        initShelf();
    }

    /// <summary>
    /// The portal above is cleared before base removal and before the accessor used for that walk
    /// is disposed.
    /// </summary>
    public override void OnBlockRemoved()
    {
        RunRemoveThaumicFoundryPortal(Api.World, Pos);
        base.OnBlockRemoved();
        BlockAccess?.Dispose();
    }

    /// <summary>
    /// Breaking drops every slot, tablet and upgrades included, then clears the portal, which drops
    /// the portal's own inventory.
    /// </summary>
    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        DropAllInventoryContents();
        RunRemoveThaumicFoundryPortal(Api.World, Pos);
        base.OnBlockBroken();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        BlockAccess?.Dispose();
    }

    //blockentityshelfrotatable
    protected override float[][] genTransformationMatrices()
    {

        // Only slots 0, 11 and 12 get a matrix, and every other entry stays null. Offsets are
        // chosen by the facing suffix in the block code, turned by MeshAngleRad, and combined with
        // a rotation about the block centre on X and Z.
        tfMatrices = new float[Inventory.Count][];
        for (int slotIndex = 0; slotIndex < Inventory.Count; slotIndex++)
        {
            if (slotIndex == SlotTablet)
            {
                float modelOffsetX = -0.25f;
                float modelOffsetY = 0.205f;
                float modelOffsetZ = 0.285f;

                if (Block.Code.Path.Contains("-north"))
                {
                    modelOffsetX = -0.25f;
                    modelOffsetY = 0.205f;
                    modelOffsetZ = 0.285f;
                }
                if (Block.Code.Path.Contains("-south"))
                {
                    modelOffsetX = 0.25f;
                    modelOffsetY = 0.205f;
                    modelOffsetZ = 0.78499997f;
                }
                if (Block.Code.Path.Contains("-east"))
                {
                    modelOffsetX = -0.25f;
                    modelOffsetY = 0.205f;
                    modelOffsetZ = 0.78499997f;
                }
                if (Block.Code.Path.Contains("-west"))
                {
                    modelOffsetX = 0.25f;
                    modelOffsetY = 0.205f;
                    modelOffsetZ = 0.285f;
                }

                Vec3f offset = new Vec3f(modelOffsetX, modelOffsetY, modelOffsetZ);
                // Transforming the offset as a direction (w = 0) turns it with the mesh, so the
                // tablet keeps its place on the model at any angle.
                offset = new Matrixf().RotateY(MeshAngleRad).TransformVector(offset.ToVec4f(0)).XYZ;

                // Scale comes first in the chain, so the translations after it are scaled along
                // with the doubled tablet model.
                tfMatrices[slotIndex] = new Matrixf()
                    .Scale(2f, 2f, 2f)
                    .Translate(offset.X, offset.Y, offset.Z)
                    .Translate(0.5f, 0.0f, 0.5f)
                    .RotateY(MeshAngleRad)
                    .Translate(-0.5f, 0.0f, -0.5f)
                    .Values;
            }
            if (slotIndex == SlotUpgradeMaxEnergy1)
            {
                float modelOffsetX = -0.375f;
                float modelOffsetY = 0.09f;
                float modelOffsetZ = 0.375f;

                if (Block.Code.Path.Contains("-north"))
                {
                    modelOffsetX = -0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }
                if (Block.Code.Path.Contains("-south"))
                {
                    modelOffsetX = -0.875f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.875f;
                }
                if (Block.Code.Path.Contains("-east"))
                {
                    modelOffsetX = -0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.875f;
                }
                if (Block.Code.Path.Contains("-west"))
                {
                    modelOffsetX = 0.125f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }

                Vec3f offset = new Vec3f(modelOffsetX, modelOffsetY, modelOffsetZ);
                offset = new Matrixf().RotateY(MeshAngleRad).TransformVector(offset.ToVec4f(0)).XYZ;

                tfMatrices[slotIndex] = new Matrixf()
                    .Translate(offset.X, offset.Y, offset.Z)
                    .Translate(0.5f, 0.0f, 0.5f)
                    .RotateY(MeshAngleRad)
                    .Translate(-0.5f, 0.0f, -0.5f)
                    .Values;
            }
            // Slot 12 uses the same offset for every facing and relies on the rotation alone.
            if (slotIndex == SlotUpgradeMaxEnergy2)
            {
                float modelOffsetX = 0.375f;
                float modelOffsetY = 0.09f;
                float modelOffsetZ = 0.375f;

                if (Block.Code.Path.Contains("-north"))
                {
                    modelOffsetX = 0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }
                if (Block.Code.Path.Contains("-south"))
                {
                    modelOffsetX = 0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }
                if (Block.Code.Path.Contains("-east"))
                {
                    modelOffsetX = 0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }
                if (Block.Code.Path.Contains("-west"))
                {
                    modelOffsetX = 0.375f;
                    modelOffsetY = 0.09f;
                    modelOffsetZ = 0.375f;
                }

                Vec3f offset = new Vec3f(modelOffsetX, modelOffsetY, modelOffsetZ);
                offset = new Matrixf().RotateY(MeshAngleRad).TransformVector(offset.ToVec4f(0)).XYZ;

                tfMatrices[slotIndex] = new Matrixf()
                    .Translate(offset.X, offset.Y, offset.Z)
                    .Translate(0.5f, 0.0f, 0.5f)
                    .RotateY(MeshAngleRad)
                    .Translate(-0.5f, 0.0f, -0.5f)
                    .Values;
            }
        }
        return tfMatrices;
    }

    //rotatable interface
    public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
    {
        // The schematic rotation is subtracted from the stored angle and written back to the tree,
        // e.g. 0 rad turned by 90 degrees becomes -π/2, about -1.571.
        MeshAngleRad = tree.GetFloat("meshAngleRad");
        MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
        tree.SetFloat("meshAngleRad", MeshAngleRad);
    }

    //rotatable interface
    public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
    {
        // Same angle update for the overload that also receives block and item ID remappings.
        MeshAngleRad = tree.GetFloat("meshAngleRad");
        MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
        tree.SetFloat("meshAngleRad", MeshAngleRad);
    }

    //blockentityshelf
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        //Tesselate the block [mesh]	
        mesher.AddMeshData(mesh, mat);

        //Tesselate the items, block items or blocks in the shelf
        base.OnTesselation(mesher, tessThreadTesselator);
        return true;
    }

    //onGameTickCheckRecipeIngredientsInPortal
    private void OnGameTickCheckRecipeIngredientsInPortal(float dt)
    {
        // Guards, in order: a tablet is present, the status is synthesis, enough charge is stored
        // for one craft, and a next ingredient is known. If any of them fails, the tick ends
        // without changes.
        if (Inventory[SlotTablet].Empty) return;
        if (!PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString())) return;
        if (ChargeCost > CurrentStoredCharge) return;
        if (NextIngredientInRecipe == null) return;

        // The portal's block entity must sit directly above the core; without it nothing is
        // consumed.
        BlockEntityStationThaumicFoundryPortalRM betfp = Api.World.BlockAccessor.GetBlockEntity(Pos.UpCopy()) as BlockEntityStationThaumicFoundryPortalRM;
        if (betfp == null) return;

        // Portal slots are scanned in order. The first item matching NextIngredientInRecipe is
        // matched against the recipe slots in enum order, and the first open slot that accepts it
        // gets exactly one item. The return after processing limits each tick to one item, e.g.
        // five matching items take five ticks, about 2.5 s.
        foreach (ItemSlot portalSlot in betfp.inventory)
        {
            if (!IsValidPortalIngredientSlot(portalSlot))
            {
                continue;
            }

            if (!DoesItemMatchNextIngredient(portalSlot.Itemstack))
            {
                continue;
            }

            foreach (ESynthesisRecipeSlot ingredientSlot in (ESynthesisRecipeSlot[])Enum.GetValues(typeof(ESynthesisRecipeSlot)))
            {
                string recipeSlotKey = ingredientSlot.ToString();

                if (!IngredientItems.ContainsKey(recipeSlotKey) || !IngredientAmounts.ContainsKey(recipeSlotKey))
                {
                    continue;
                }

                if (!DoesItemMatchRecipeIngredient(recipeSlotKey, portalSlot.Itemstack))
                {
                    continue;
                }

                if (ProcessOneRecipeIngredient(betfp, portalSlot, ingredientSlot, recipeSlotKey))
                {
                    return;
                }
            }
        }
    }

    //rmhelpers send chat message
    private void SendPlayerMessage(Entity entityIn, string messageIn)
    {
        // Only the client side sends the packet; on the server the call does nothing.
        if (entityIn.World.Side.IsClient())
        {
            RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
        }
    }

    //run checks for magecandle or power core item
    public void RunChecksForTabletAndFuelSlots(IWorldAccessor world, BlockPos pos)
    {
        //server only part
        //portal run start
        if (world.Api.Side == EnumAppSide.Server)
        {
            // Server only. Three cases follow. A foreign block above forces idle. A tablet without
            // an active run starts synthesis, places the portal and loads its recipe. No tablet
            // during an active run returns to idle and removes the portal. ReadyToCraftItems makes
            // the last two act only on a change.
            if (pos == null) { return; }

            //missing portal start
            if (world.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Id != 0 && !world.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-"))
            {
                // The removal walk touches only air or portal blocks, so the foreign block above
                // stays in place.
                PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
                ReadyToCraftItems = false;

                RunRemoveThaumicFoundryPortal(Api.World, pos);
                MarkDirty(true);
                return;
            }
            else if (!Inventory[SlotTablet].Empty)
            {
                if (ReadyToCraftItems != true)
                {
                    PowerStatus = EThaumicFoundryCorePowerStatus.synthesis.ToString();
                    ReadyToCraftItems = true;

                    RunAddThaumicFoundryProtal(Api.World, pos, PowerStatus);
                    // The recipe key comes from index 1 of the tablet's code path, read through
                    // Itemstack.Item. The portal is placed first, and loading the recipe then sets
                    // the first ingredient as the next one.
                    string replaceString = Regex.Replace(Inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                    RunThaumicFoundryStartItemBlockCreationProcess(replaceString);
                    MarkDirty(true);
                }
            }
            else
            {
                if (ReadyToCraftItems == true)
                {
                    PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
                    ReadyToCraftItems = false;

                    RunRemoveThaumicFoundryPortal(Api.World, pos);
                    MarkDirty(true);
                }
            }

            //missing portal end
            //portal run end
        }
    }
    //run checks for magecandle or power core item

    //ThaumicFoundryResetItemBlockCreationProcess
    public void RunThaumicFoundryResetItemBlockCreationProcess(bool dropinventory)
    {
        // Returns to idle and clears every recipe field to empty dictionaries, zero or null. With
        // dropinventory it also drops all slots, tablet and upgrades included.
        PowerStatus = EThaumicFoundryCorePowerStatus.idle.ToString();
        InputTotalTimeToCompleteRecipe = 0f;

        IngredientItems = new Dictionary<string, AssetLocation>();
        IngredientAmounts = new Dictionary<string, int>();

        OptionalIngredientItems = new Dictionary<string, AssetLocation>();
        OptionalIngredientAmounts = new Dictionary<string, int>();

        RunestoneTierRecipe = 0;

        OutputItemId = null;
        OutputBlockId = null;
        OutputAmount = 0;
        ChargeCost = 0;

        if (dropinventory)
        {
            DropAllInventoryContents();
        }

        NextIngredientInRecipe = "";
        MarkDirty(true);
    }

    //thaumic foundry create item
    public void RunThaumicFoundryCreateItem(IWorldAccessor worldIn)
    {
        // Charge is spent first, e.g. 60 stored with a cost of 25 leaves 35; the tick path reaches
        // this only when the cost does not exceed the stored charge.
        CurrentStoredCharge -= ChargeCost;

        //item output section
        if (OutputItemId != null && OutputItemId != "")
        {
            ItemStack output = new ItemStack(Api.World.GetItem(new AssetLocation(OutputItemId)), OutputAmount);

            if (output != null)
            {
                // Empties every slot except the tablet and the upgrades, so the consumed
                // ingredients are used up by the craft.
                for (int i = 0; i < Inventory.Count; i++)
                {
                    if (i != SlotTablet && i != SlotUpgradeMaxEnergy1 && i != SlotUpgradeMaxEnergy2)
                    {
                        Inventory[i].Itemstack = null;
                        Inventory[i].MarkDirty();
                    }
                }
                // The result appears at the horizontal centre of the core, 1.5 blocks up, inside
                // the portal space.
                Vec3d ejectItemPos = new Vec3d(Pos.X + 0.5F, Pos.Y + 1.5F, Pos.Z + 0.5F);

                CustomEntityItemSpawn(worldIn, output, ejectItemPos);

                NextIngredientInRecipe = "";
                worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 4, 0.1f);

                OutputItemId = null;
                OutputBlockId = null;

                // Reloading the same tablet's recipe starts the next cycle at once, so the station
                // keeps crafting while ingredients and charge last.
                string replaceString = Regex.Replace(Inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                RunThaumicFoundryStartItemBlockCreationProcess(replaceString);
                MarkDirty(true);
            }
        }
        //item output section

        //item output section
        if (OutputBlockId != null && OutputBlockId != "")
        {
            ItemStack output = new ItemStack(Api.World.GetBlock(new AssetLocation(OutputBlockId)), OutputAmount);

            if (output != null)
            {
                for (int i = 0; i < Inventory.Count; i++)
                {
                    if (i != SlotTablet && i != SlotUpgradeMaxEnergy1 && i != SlotUpgradeMaxEnergy2)
                    {
                        Inventory[i].Itemstack = null;
                        Inventory[i].MarkDirty();
                    }
                }

                Vec3d ejectItemPos = new Vec3d(Pos.X + 0.5F, Pos.Y + 1.5F, Pos.Z + 0.5F);
                CustomEntityItemSpawn(worldIn, output, ejectItemPos);

                NextIngredientInRecipe = "";
                worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 4, 0.1f);

                OutputItemId = null;
                OutputBlockId = null;

                string replaceString = Regex.Replace(Inventory[SlotTablet].Itemstack.Item.FirstCodePart(1), "-", "");
                RunThaumicFoundryStartItemBlockCreationProcess(replaceString);
                MarkDirty(true);
            }
        }
        //item output section
    }

    //thaumic foundry start item creation thru tablet recipe
    public void RunThaumicFoundryStartItemBlockCreationProcess(string recipeIn)
    {
        // Copies the registry recipe into the core. The dictionaries are new copies, so counting
        // down never alters the shared recipe, and optional ingredients are copied only when the
        // recipe defines them. The first ingredient becomes the next expected one, so the recipe
        // needs an ingredientslot1 entry.
        ThaumicFoundryRecipes thaumicFoundryRecipes = DravoLor.ThaumicFoundryRecipes[recipeIn];
        OutputItemId = null;
        OutputBlockId = null;
        InputTotalTimeToCompleteRecipe = thaumicFoundryRecipes.TotalTimeToCompleteRecipe;
        IngredientItems = new Dictionary<string, AssetLocation>(thaumicFoundryRecipes.IngredientItems);
        IngredientAmounts = new Dictionary<string, int>(thaumicFoundryRecipes.IngredientAmounts);
        if (thaumicFoundryRecipes.OptionalIngredientItems != null)
        {
            OptionalIngredientItems = new Dictionary<string, AssetLocation>(thaumicFoundryRecipes.OptionalIngredientItems);
        }
        if (thaumicFoundryRecipes.OptionalIngredientAmounts != null)
        {
            OptionalIngredientAmounts = new Dictionary<string, int>(thaumicFoundryRecipes.OptionalIngredientAmounts);
        }
        RunestoneTierRecipe = thaumicFoundryRecipes.RunestoneTier;
        OutputItemId = thaumicFoundryRecipes.OutputItemId;
        OutputBlockId = thaumicFoundryRecipes.OutputBlockId;
        OutputAmount = thaumicFoundryRecipes.OutputAmount;
        ChargeCost = thaumicFoundryRecipes.ChargeCost;
        NextIngredientInRecipe = IngredientItems[ESynthesisRecipeSlot.ingredientslot1.ToString()].ToString();

        MarkDirty(true);
    }

    /// <summary>
    /// Drops slots 1 to 10, or 0 to 10 when droptabletIn is true, as item entities 1.5 blocks above
    /// the core's centre, then empties them. Upgrade slots 11 and 12 are never touched, and the
    /// block above is marked dirty so the portal refreshes.
    /// </summary>
    public void DropAllSynthesisInventoryContents(bool droptabletIn)
    {
        Vec3d pos_vec3d = Pos.ToVec3d();
        int dropAfterSlot = 0;
        if (droptabletIn == false)
        {
            dropAfterSlot = 1;
        }
        Vec3d spawnParticlesPos = new Vec3d(pos_vec3d.X + 0.5F, pos_vec3d.Y + 1.5F, pos_vec3d.Z + 0.5F);
        for (int i = dropAfterSlot; i <= 10; i++)
        {
            Api.World.SpawnItemEntity(Inventory[i].Itemstack, spawnParticlesPos, new Vec3d(0, 0, 0));
            Inventory[i].Itemstack = null;
            Inventory[i].MarkDirty();
        }

        Api.World.BlockAccessor.MarkBlockDirty(Pos.UpCopy());
        Api.World.BlockAccessor.MarkBlockEntityDirty(Pos.UpCopy());
    }

    /// <summary>
    /// Drops every slot, tablet and upgrades included, at the core's corner position and empties
    /// each one.
    /// </summary>
    private void DropAllInventoryContents()
    {
        Vec3d pos_vec3d = Pos.ToVec3d();
        Vec3d spawnParticlesPos = pos_vec3d.AddCopy(0.5F, 1.5F, 0.5F);

        for (int i = 0; i < Inventory.Count; i++)
        {
            Api.World.SpawnItemEntity(Inventory[i].Itemstack, new Vec3d(pos_vec3d.X, pos_vec3d.Y, pos_vec3d.Z), new Vec3d(0, 0, 0));
            Inventory[i].Itemstack = null;
            Inventory[i].MarkDirty();
        }
    }

    //thaumic foundry add portal
    public void RunAddThaumicFoundryProtal(IWorldAccessor world, BlockPos pos, String powerstatusIn)
    {
        // Nothing is placed for idle; only a non-idle status gets a portal block.
        if (powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()))
        {
            return;
        }

        BlockPos blockpos = pos.AddCopy(0, 1, 0);
        // Begin refreshes the caching accessor's cache before the walk, whose minimum and maximum
        // are the same position, so exactly one block is visited.
        BlockAccess.Begin();

        BlockAccess.WalkBlocks(blockpos, blockpos, delegate (Block block, int x, int y, int z)
        {
            if (powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.idle.ToString()))
            {
                if (block.Code.Path.Contains("thaumicfoundryportal-" + EThaumicFoundryCorePowerStatus.idle.ToString()))
                {
                    return;
                }
            }

            // A portal already in the requested status is left alone, so repeated calls do not
            // respawn it.
            if (powerstatusIn.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()))
            {
                if (block.Code.Path.Contains("thaumicfoundryportal-" + EThaumicFoundryCorePowerStatus.synthesis.ToString()))
                {
                    return;
                }
            }

            //add blocks for new statuses
            if (block.Id == 0)
            {
                // On air, the portal variant for the status is set, e.g. synthesis gives
                // "dravolor:thaumicfoundryportal-synthesis", and a portal block entity is
                // spawned there.
                Block wrappingBlock = Api.World.GetBlock(new AssetLocation("dravolor:thaumicfoundryportal-" + powerstatusIn));
                BlockAccess.SetBlock(wrappingBlock.Id, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));

                // Need to spawn a new blockentity, because the client rely on it
                BlockEntityStationThaumicFoundryPortalRM BEFP = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationThaumicFoundryPortalRM.NAME) as BlockEntityStationThaumicFoundryPortalRM;
                // The created portal object is given the API, behaviours, its position and this
                // core's position.
                BEFP.Api = Api;
                BEFP.CreateBehaviors(wrappingBlock, world);
                BEFP.Pos = new BlockPos(x, y, z, pos.dimension);
                BEFP.ThaumicFoundryCorePos = Pos.AsVec3i;

                BlockAccess.SpawnBlockEntity("BlockEntityStationThaumicFoundryPortalRM", new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
            }

            //swap already set block to wrapping block for new statuses
            if (block is BlockStationThaumicFoundryPortalRM)
            {
                // A portal block in another status is swapped: its block entity is removed, the
                // block is replaced by the new variant, and a fresh block entity is spawned. On
                // the client, the animation for the new variant is started.
                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, pos.dimension));
                Block wrappingBlock = Api.World.GetBlock(new AssetLocation("dravolor:thaumicfoundryportal-" + powerstatusIn));
                BlockAccess.SetBlock(wrappingBlock.Id, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));

                // Need to spawn a new blockentity, because the client rely on it
                BlockEntityStationThaumicFoundryPortalRM BEFP = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationThaumicFoundryPortalRM.NAME) as BlockEntityStationThaumicFoundryPortalRM;
                BEFP.Api = Api;
                BEFP.CreateBehaviors(wrappingBlock, world);
                BEFP.Pos = new BlockPos(x, y, z, pos.dimension);
                BEFP.ThaumicFoundryCorePos = Pos.AsVec3i;

                if (Api.World.Side == EnumAppSide.Client)
                {
                    float MeshAngle = Block.Shape.rotateY;
                    BEFP.animUtil?.InitializeAnimator("thaumicfoundrycore" + wrappingBlock.LastCodePart(), null, null, new Vec3f(0f, MeshAngle, 0f));
                    BEFP.AnimationActivate();
                }

                BlockAccess.SpawnBlockEntity("BlockEntityStationThaumicFoundryPortalRM", new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
            }

        }, false);

        MarkDirty(true);
    }

    /// <summary>
    /// Clears the position above the core when it holds air or a portal block. A portal block
    /// entity there drops its inventory at that block's centre, stops its animation and runs its
    /// removal, then the block becomes air and its entity is removed. Any other block is left in
    /// place.
    /// </summary>
    public void RunRemoveThaumicFoundryPortal(IWorldAccessor world, BlockPos pos)
    {
        BlockPos blockpos = pos.AddCopy(0, 1, 0);
        BlockAccess.Begin();

        BlockAccess.WalkBlocks(blockpos, blockpos, delegate (Block block, int x, int y, int z)
        {
            //remove block from world
            if (block.Id == 0)
            {
                BlockEntityStationThaumicFoundryPortalRM bestffp = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) as BlockEntityStationThaumicFoundryPortalRM;
                if (bestffp != null)
                {
                    bestffp.inventory.DropAll(Pos.UpCopy().ToVec3d().AddCopy(0.5F, 0.5F, 0.5F));
                    bestffp.AnimationDeactivate();
                    bestffp.OnBlockRemoved();
                }
                //remove block from world
                BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockModified(new BlockPos(x, y, z, pos.dimension));
            }

            if (block.Id == 0 || block is BlockStationThaumicFoundryPortalRM)
            {
                BlockEntityStationThaumicFoundryPortalRM bestffp = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) as BlockEntityStationThaumicFoundryPortalRM;
                if (bestffp != null)
                {
                    bestffp.inventory.DropAll(Pos.UpCopy().ToVec3d().AddCopy(0.5F, 0.5F, 0.5F));
                    bestffp.AnimationDeactivate();
                    bestffp.OnBlockRemoved();
                }
                //remove block from world
                BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockModified(new BlockPos(x, y, z, pos.dimension));
            }

        }, false);

        MarkDirty(true);
    }


    /// <summary>
    /// Server only. Trims each consumed ingredient slot down to the recipe's full amount and throws
    /// the surplus out beside the portal, e.g. a slot holding 6 where the recipe asks for 4 keeps 4
    /// and spawns 2.
    /// </summary>
    public void RunCheckToSeeIfTooManyItemsWereConsumed()
    {
        if (Api.Side.IsClient()) { return; }

        if (Inventory[SlotTablet].Empty) return;

        string replaceString = Regex.Replace(Inventory[SlotTablet].Itemstack.Collectible.FirstCodePart(1), "-", "");
        ThaumicFoundryRecipes thaumicFoundryRecipes = DravoLor.ThaumicFoundryRecipes[replaceString];

        foreach (KeyValuePair<string, int> ingredientPair in thaumicFoundryRecipes.IngredientAmounts)
        {
            string ingredientSlotName = ingredientPair.Key;
            int consumedAmount = ingredientPair.Value;

            if (Enum.TryParse(ingredientSlotName, out ESynthesisRecipeSlot ingredientSlot) == false)
            {
                continue;
            }

            // The ingredient slot index is the enum value plus one, which keeps slot 0 for the
            // tablet. Keys that are not enum names, or that land past the inventory, are skipped.
            int inventoryIndex = (int)ingredientSlot + 1;

            if (inventoryIndex >= Inventory.Count)
            {
                continue;
            }

            ItemSlot ingredientInventorySlot = Inventory[inventoryIndex];
            if (ingredientInventorySlot.Empty) continue;

            int currentAmount = ingredientInventorySlot.StackSize;

            //throw them items someWHERE
            if (currentAmount > consumedAmount)
            {
                int remainingItems = currentAmount - consumedAmount;

                //creats items back to 0, exracts them into inventory, sets inventroy to number, puts them
                ItemStack removeItems1 = ingredientInventorySlot.Itemstack.Class == EnumItemClass.Block
                    ? new ItemStack(ingredientInventorySlot.Itemstack.Block, consumedAmount)
                    : new ItemStack(ingredientInventorySlot.Itemstack.Item, consumedAmount);

                // Both stacks are rebuilt from the bare block or item, so attributes of the
                // original stack are not carried over.
                ingredientInventorySlot.Itemstack = null;
                ingredientInventorySlot.Itemstack = removeItems1;
                ingredientInventorySlot.MarkDirty();

                Vec3d spawnParticlesPos = Pos.AddCopy(0f, 1.5f, 0f).ToVec3d();

                //throws remaining items in front of the portal
                ItemStack removeItems2 = ingredientInventorySlot.Itemstack.Class == EnumItemClass.Block
                    ? new ItemStack(ingredientInventorySlot.Itemstack.Block, remainingItems)
                    : new ItemStack(ingredientInventorySlot.Itemstack.Item, remainingItems);
                Api.World.SpawnItemEntity(
                        removeItems2,
                        new Vec3d(spawnParticlesPos.X - 1.5f, spawnParticlesPos.Y + 0.75f, spawnParticlesPos.Z + 0.5f),
                        new Vec3d(0, 0, 0));

                MarkDirty(true);
            }
        }
    }

    //custom entity items
    public void CustomEntityItemSpawn(IWorldAccessor worldIn, ItemStack itemstackIn, Vec3d positionIn)
    {
        // Picks a random light tint, each RGB channel 150 to 199 and alpha 220 to 254, and
        // converts it to HSV for the particle burst. On the server it then spawns the result as a
        // motionless item entity.
        int red = 0;
        int green = 0;
        int blue = 0;
        int alpha = 0;

        red = 150 + worldIn.Rand.Next(50);
        green = 150 + worldIn.Rand.Next(50);
        blue = 150 + worldIn.Rand.Next(50);
        alpha = 220 + worldIn.Rand.Next(35);
        int[] hsv = ColorUtil.RgbToHsvInts(red, green, blue);

        TrySpawnSphereSelectParticles(worldIn, 100, false, hsv[0], hsv[1], hsv[2], alpha, 0.5f);

        if (worldIn.Side.IsServer())
        {
            EntityItem entityitem = new EntityItem();

            entityitem.Code = GlobalConstants.EntityItemTypeCode;
            // The simulation range is three quarters of the default, truncated to an integer.
            entityitem.SimulationRange = (int)(0.75f * (double)GlobalConstants.DefaultSimulationRange);

            entityitem.Itemstack = itemstackIn;
            entityitem.Pos.SetPosWithDimension(positionIn);

            //flag custom item behavior
            entityitem.WatchedAttributes.SetBool("entityitem-ignoresynthesisportal_rm", true);
            // The custom flag is marked dirty so it is synced to clients along with the entity.
            entityitem.WatchedAttributes.MarkPathDirty("entityitem-ignoresynthesisportal_rm");

            Vec3d velocity = new Vec3d(0, 0, 0);

            entityitem.Pos.Motion = velocity;
            entityitem.ServerPos.SetFrom(entityitem.Pos);
            entityitem.Slot.MarkDirty();

            worldIn.SpawnEntity(entityitem);
        }
    }

    //try to send packet to spwansphereparticle
    private void TrySpawnSphereSelectParticles(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // Client only. Spawns maxloopIn particles on a sphere of radius 0.25 around the point 1.5
        // blocks above the core's centre, each aimed at that centre.
        if (worldIn.Side.IsServer()) { return; }

        Vec3d posVec3d = Pos.ToVec3d();

        //spawn sphere spiral particles
        int red = rIn;
        int green = gIn;
        int blue = bIn;
        int alpha = aIn;

        AdvancedParticleProperties hungrySmokeParticles = new AdvancedParticleProperties()
        {
            HsvaColor = new[] {NatFloat.createUniform(red, 0),
                NatFloat.createUniform(green, 0),
                NatFloat.createUniform(blue, 0),
                NatFloat.createUniform(alpha, 0)},
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) },
            VelocityEvolve = new[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.25f, 0.13f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),
            VertexFlags = 200,
            GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
            LifeLength = NatFloat.createUniform(0.25f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };

        hungrySmokeParticles.Quantity.avg = (1.2f);
        hungrySmokeParticles.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5f) / 4;
        hungrySmokeParticles.Velocity[1].avg = (float)(0.3f + (0.3f * worldIn.Rand.NextDouble())) * (2f);
        hungrySmokeParticles.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5f) / 4;
        // Each axis then varies by ±0.8 around the per-particle average set in the loop.
        hungrySmokeParticles.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

        hungrySmokeParticles.PosOffset[0].var = (0.0f);
        hungrySmokeParticles.PosOffset[1].var = (0.0f);
        hungrySmokeParticles.PosOffset[2].var = (0.0f);

        Vec3d playerstartpos = posVec3d.Add(0.5, 1.50, 0.50);
        for (int i = 0; i < maxloopIn; i++)
        {
            //play aoe particles around spawn area
            Vec3d v1 = playerstartpos;
            // A random vector normalised to length 1 and scaled by 0.25 places the particle on the
            // sphere surface.
            Vec3f normalized_ranfloats = new Vec3f(
                (float)(worldIn.Rand.NextDouble() - 0.5f),
                (float)(worldIn.Rand.NextDouble() - 0.5f),
                (float)(worldIn.Rand.NextDouble() - 0.5f)
            ).Normalize();

            float increased_ranfloats = 0.25f;

            Vec3d v2 = v1.AddCopy(
                normalized_ranfloats.X * increased_ranfloats,
                normalized_ranfloats.Y * increased_ranfloats,
                normalized_ranfloats.Z * increased_ranfloats
            );

            hungrySmokeParticles.basePos.Set(v2.X, v2.Y, v2.Z);

            // Direction from the particle back to the centre. Multiplied by a random speed of 0 to
            // 200, it sends the particle inward, e.g. a particle 0.25 east of centre gets a
            // velocity pointing west.
            Vec3f normalized_distfromcenter = new Vec3f(
                (float)(v1.X - v2.X),
                (float)(v1.Y - v2.Y),
                (float)(v1.Z - v2.Z)
            ).Normalize();

            float increased_velocity = 200 * (float)worldIn.Rand.NextDouble();

            Vec3f v4 = normalized_distfromcenter * increased_velocity;

            //set sphere to velocity points towards the center
            hungrySmokeParticles.Velocity[0].avg = (float)v4.X;
            hungrySmokeParticles.Velocity[1].avg = (float)v4.Y;
            hungrySmokeParticles.Velocity[2].avg = (float)v4.Z;
            hungrySmokeParticles.TerrainCollision = false;
            worldIn.SpawnParticles(hungrySmokeParticles);
        }
    }

    //refresh the next ingredient from the remaining recipe list
    private void ForceUpdateForNextIngredient(BlockEntityStationThaumicFoundryCoreRM becc)
    {
        //items ingredients recipe list update
        if (becc.Api.World.Side == EnumAppSide.Server)
        {
            // On the server, the first recipe slot in enum order that still has an ingredient
            // becomes the next one, and the core syncs only when that value changes. With no
            // ingredients left, the previous value stays.
            if (becc.IngredientItems != null)
            {
                foreach (ESynthesisRecipeSlot ingredientSlot in (ESynthesisRecipeSlot[])Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                {
                    if (becc.IngredientItems.ContainsKey(ingredientSlot.ToString()))
                    {
                        if (becc.NextIngredientInRecipe == null || !becc.NextIngredientInRecipe.Equals(becc.IngredientItems[ingredientSlot.ToString()].ToString()))
                        {
                            becc.NextIngredientInRecipe = becc.IngredientItems[ingredientSlot.ToString()].ToString();
                            becc.MarkDirty(true);
                        }
                        break;
                    }
                }
            }
        }
        //items ingredients recipe list update

        becc.RunChecksForTabletAndFuelSlots(Api.World, becc.Pos);
    }


    //extracted from run
    private bool IsValidPortalIngredientSlot(ItemSlot slot)
    {
        // Rejects null, empty and unresolved slots, so the code comparisons that follow can read
        // Collectible.Code without further null checks.
        if (slot == null)
        {
            return false;
        }

        if (slot.Empty)
        {
            return false;
        }

        if (slot.Itemstack == null)
        {
            return false;
        }

        if (slot.Itemstack.Collectible == null)
        {
            return false;
        }

        if (slot.Itemstack.Collectible.Code == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Wildcard codes are matched by substrings of the item path, e.g. a path containing both
    /// "elementalcrystals-" and "-small-" satisfies the small crystal wildcard. Any other code must
    /// equal the item's full domain:path exactly.
    /// </summary>
    private bool DoesItemMatchNextIngredient(ItemStack itemStack)
    {
        if (NextIngredientInRecipe == null)
        {
            return false;
        }

        if (itemStack == null || itemStack.Collectible == null || itemStack.Collectible.Code == null)
        {
            return false;
        }

        string expectedIngredient = NextIngredientInRecipe;
        string itemPath = itemStack.Collectible.Code.Path;

        if (expectedIngredient.Equals("dravolor:wildcard-essenceashtier1"))
        {
            return itemPath.Contains("essenceashtier1-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalssmall"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-small-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalslarge"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-large-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalsmedium"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-medium-");
        }

        string fullItemCode = itemStack.Collectible.Code.Domain + ":" + itemStack.Collectible.Code.Path;

        return fullItemCode.Equals(expectedIngredient);
    }

    /// <summary>
    /// Same wildcard rules as DoesItemMatchNextIngredient, but checked against one recipe slot. A
    /// plain code is compared as an AssetLocation.
    /// </summary>
    private bool DoesItemMatchRecipeIngredient(string recipeSlotKey, ItemStack itemStack)
    {
        if (!IngredientItems.ContainsKey(recipeSlotKey))
        {
            return false;
        }

        if (itemStack == null || itemStack.Collectible == null || itemStack.Collectible.Code == null)
        {
            return false;
        }

        AssetLocation expectedAssetLocation = IngredientItems[recipeSlotKey];
        string expectedIngredient = expectedAssetLocation.ToString();
        string itemPath = itemStack.Collectible.Code.Path;

        if (expectedIngredient.Equals("dravolor:wildcard-essenceashtier1"))
        {
            return itemPath.Contains("essenceashtier1-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalssmall"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-small-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalslarge"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-large-");
        }

        if (expectedIngredient.Equals("dravolor:wildcard-elementalcrystalsmedium"))
        {
            return itemPath.Contains("elementalcrystals-") && itemPath.Contains("-medium-");
        }

        return expectedAssetLocation.Equals(itemStack.Collectible.Code);
    }

    /// <summary>
    /// Server only. Moves one item from the portal into the recipe slot's inventory slot, counts
    /// the ingredient down, plays a sizzle and syncs both block entities. It then crafts if the
    /// recipe is complete and always refreshes the next ingredient and the station status.
    /// Returns false, with nothing changed, when the recipe slot refuses the item, so the caller
    /// tries the next recipe slot; on the client it returns true without doing anything.
    /// </summary>
    private bool ProcessOneRecipeIngredient(
        BlockEntityStationThaumicFoundryPortalRM betfp,
        ItemSlot portalSlot,
        ESynthesisRecipeSlot recipeslot,
        string recipeSlotKey)
    {
        if (!Api.World.Side.IsServer()) return true;

        // The enum value plus one gives the inventory slot, e.g. value 2 maps to slot 3.
        int recipeSlotIndex = (int)recipeslot + 1;
        ItemSlot recipeInventorySlot = Inventory[recipeSlotIndex];

        if (!TryMoveOneItemToIngredientSlot(portalSlot, recipeInventorySlot, recipeSlotIndex))
        {
            return false;
        }

        ReduceRecipeIngredientAmount(recipeSlotKey);

        Api.World.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 8, 0.15f);

        MarkDirty(true);
        betfp.MarkDirty(true);

        // Crafting fires only once every ingredient key is gone and the tablet slot still holds a
        // tablet.
        if (IngredientItems.Count == 0 && !Inventory[0].Empty)
        {
            RunThaumicFoundryCreateItem(Api.World);
        }

        ForceUpdateForNextIngredient(this);
        return true;
    }

    /// <summary>
    /// Moves exactly one item. An empty target takes a one-item clone, and a target holding the
    /// same code grows by one. A target holding anything else refuses, e.g. a wildcard crystal slot
    /// that already holds one crystal kind rejects a different kind, leaving that item in the
    /// portal.
    /// </summary>
    private bool TryMoveOneItemToIngredientSlot(
        ItemSlot portalSlot,
        ItemSlot ingredientSlot,
        int inventorySlotId)
    {
        ItemStack amountofitem = portalSlot.Itemstack.Clone();
        amountofitem.StackSize = 1;

        if (ingredientSlot.Empty)
        {
            ingredientSlot.Itemstack = amountofitem;
        }
        else if (ingredientSlot.Itemstack.Collectible.Code.Equals(amountofitem.Collectible.Code))
        {
            ingredientSlot.Itemstack.StackSize++;
        }
        else
        {
            return false;
        }

        // The target slot is flagged dirty before the portal loses its item.
        Inventory.MarkSlotDirty(inventorySlotId);
        portalSlot.TakeOut(1);
        portalSlot.MarkDirty();

        return true;
    }

    /// <summary>
    /// Counts one down and removes the slot from both dictionaries at zero, e.g. 2 to 1 to 0, then
    /// the key is gone. An empty IngredientItems signals that the recipe is complete.
    /// </summary>
    private void ReduceRecipeIngredientAmount(string recipeSlotKey)
    {
        IngredientAmounts[recipeSlotKey]--;

        if (IngredientAmounts[recipeSlotKey] <= 0)
        {
            IngredientItems.Remove(recipeSlotKey);
            IngredientAmounts.Remove(recipeSlotKey);
        }
    }
}
