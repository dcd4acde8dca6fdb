/*
 * Runs the core block of a multiblock oculus. A one-second tick, on both sides, checks the pillar
 * runestones, the frame blocks and a three-by-three opening around the core, laid out by the
 * block's facing. On the server, the structure counts as complete once a pedestal is linked, and
 * the tick then fills the opening with portal blocks whose code carries the power status and
 * facing, or removes them and drops the inventory when the structure breaks. Recipe state is
 * copied from the recipe table and saved in the tree attributes. The client side shows hover text
 * and highlights the missing blocks using structure definitions read from the block's attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using dravolor.src.common.entity.behavior;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.block;
using dravolor.src.common.blockentity.station.altar;

#nullable disable

namespace dravolor.src.common.blockentity.station;

/// <summary>
/// Block entity for the oculus core. Structure, recipe and power state live in its properties, and
/// ToTreeAttributes and FromTreeAttributes keep them in step between server and client.
/// </summary>
public class BlockEntityStationOculusCoreRM : BlockEntityStationGenericRM
{

    /// <summary>
    /// Rift registry fetched in Initialize. SpawnRiftAtLocation uses it, so that method needs
    /// Initialize to have run first.
    /// </summary>
    protected ModSystemRifts RiftSys;

    /// <summary>
    /// Resolves through the animatable behavior on each access and yields null when the block has
    /// no such behavior.
    /// </summary>
    private BlockEntityAnimationUtil animUtil
    {
        get => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
    }
    
    public static string NAME { get; } = "BlockEntityStationOculusCoreRM";
    /// <summary>
    /// Prefix of the inventory id. Initialize appends the core's X/Y/Z so that each core gets its
    /// own inventory id.
    /// </summary>
    protected string OculusInventoryIDTextOnly { get; } = "blockentity-oculus-anchorinventoryid_rm";
    /// <summary>
    /// Tier from 0 to 3, taken from the four pillar runestones. Both RunRunestoneCapUpdate and
    /// RunOculusChecksForCompletion write it, and 0 means the pillars are missing or mixed.
    /// </summary>
    public int RunestoneTierCaps {get;set;}
    public int RunestoneTierRecipe {get;set;}
    /// <summary>
    /// Position of the linked pedestal, or null when none is linked. A null value blocks
    /// completion, clears both completion flags and makes the infusion tick drop the inventory.
    /// </summary>
    public Vec3i ConnectedOculusPedestalPos {get;set;}
    /// <summary>
    /// First completion stage. It turns true only with pillars, frame, a clear opening and a linked
    /// pedestal, and false again once pillars, frame or the pedestal link are lost.
    /// </summary>
    public bool MultiblockStructureComplete {get;set;}
    /// <summary>
    /// Second completion stage. It also needs a pedestal block entity to exist at
    /// ConnectedOculusPedestalPos, and GetBlockInfo reports it ahead of the frame state.
    /// </summary>
    public bool CompletedOculus {get;set;}
    /// <summary>
    /// Saved and restored with the tree, and set back to 0 by
    /// RunOculusResetItemBlockCreationProcess.
    /// </summary>
    public int WrongItemCounter { get; set;}
    public bool CraftingRecipePaused { get; set;}
    /// <summary>
    /// Code string of the ingredient the pedestal should show next. It is "game:rot" after loading
    /// without a value and after a reset, and "none" after the tick drops the inventory.
    /// </summary>
    public string NextIngredientInRecipe { get; set; }
    /// <summary>
    /// Essence flags. Only the reset sets them here, always to false.
    /// </summary>
    public bool RequireEssenceNeutral { get;set;}
    public bool RequireEssenceLight { get;set;}
    public bool RequireEssenceDark { get;set;}
    /// <summary>
    /// Essence amounts. RunOculusStartItemBlockCreationProcess fills only the one that matches
    /// RequiredEssenceType.
    /// </summary>
    public int RequireEssenceNeutralAmount { get;set;}
    public int RequireEssenceLightAmount { get;set;}
    public int RequireEssenceDarkAmount { get;set;}
    /// <summary>
    /// Holds a name of an EOculusCorePowerStatus value, such as onrequiresessencelight, and is
    /// compared against those names.
    /// </summary>
    public string RequiredEssenceType { get; set; }
    public string OutputItemId { get; set; }
    public string OutputBlockId { get; set; }
    public int OutputAmount { get; set; }
    /// <summary>
    /// Keyed by ESynthesisRecipeSlot names, and these dictionaries are copies of the recipe's
    /// dictionaries. The tick scans IngredientItems in enum order to pick the next ingredient.
    /// </summary>
    public Dictionary<string,AssetLocation> IngredientItems { get; set; }
    public Dictionary<string,int> IngredientAmounts { get; set; }
    public Dictionary<string,AssetLocation> OptionalIngredientItems { get; set; }
    public Dictionary<string,int> OptionalIngredientAmounts { get; set; }
    /// <summary>
    /// Candidate structure definitions loaded in Initialize from the "multiblockStructures"
    /// attribute. Interact highlights the one with the fewest wrong blocks.
    /// </summary>
    private List<MultiblockStructure> msPossibleList = new List<MultiblockStructure>();
    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "StationOculusContents";
    public virtual string DialogTitle => Lang.Get("Oculus");

    /// <summary>
    /// Slot indexes and item costs. Slot 0 doubles as the recipe intake slot in
    /// RunCheckToSeeIfTooManyItemsWereConsumed and ToTreeAttributes.
    /// </summary>
    public int SlotInput1 = 0;
    public int SlotInput2 = 1;
    public int SlotFuel = 2;
    public int SlotOutput = 3;
    public int ItemCostInput1 = 4;
    public int ItemCostInput2 = 4;
    public int ItemCostFuel = 8;
    public int BaseTick { get; set; }
    public bool AltarBlockPoweredOn { get; set; }
    public float StoredManaCurrent { get; set; }
    public float StoredManaMax { get; set; }
    public float InputTotalTimeToCompleteRecipe { get; set; }
    public float InputItemProcessingTime { get; set; }
    public float InputItemProcessCounter { get; set; }
    public float ProcessingTimeCurrent { get; set; }
    public float ProcessingTimeMax { get; set; }
    public string NextReagentInOculusRecipe { get; set; }
    public Dictionary<string,int> IngredientAmountsOriginalDictionary {get;set;}
    /// <summary>
    /// Set in Initialize to 5 and 6. TriggerExplosion uses both values, and nearToClaimedLand uses
    /// the block radius for its claim box.
    /// </summary>
    public double BlastRadiusDamageBlock { get; set; }
    public double BlastRadiusDamageEntity { get; set; }
    /// <summary>
    /// Only the entity timestamp is written here, set to world elapsed milliseconds on every
    /// infusion tick.
    /// </summary>
    public long lastOwnPlayerCollideMs { get; private set; }
    public long lastEntityCollideMs {get; private set; }
    /// <summary>
    /// Countdown state shared by Interact and OnGameTickHighlights. Interact starts it, and the
    /// tick clears the highlights once the count passes 10.
    /// </summary>
    public bool IsTimerForHighlightResetRunning {get;set;}
    public int TimerForHighlightReset {get;set;}

    /// <summary>
    /// Fixes the slot count at 32, builds the inventory and wires its events. The inventory id and
    /// position are only assigned later, in Initialize.
    /// </summary>
    public BlockEntityStationOculusCoreRM() : base()
    {
        MaxSlots = 32;
        BaseTick = 1;
        IsTimerForHighlightResetRunning = false;
        TimerForHighlightReset = 0;

        // The slot factory returns a plain ItemSlot for every id, SlotInput1 included.
        inventory = new InventoryGeneric(MaxSlots, null, null, (id, self) =>
        {
            if (id == SlotInput1)
            {
                return new ItemSlot(self);
            }
            return new ItemSlot(self);
        });

        // Slot changes resync and redraw the block, and closing the inventory disposes the dialog.
        inventory.SlotModified += OnSlotModified;
        inventory.OnInventoryClosed += OnInventoryClosed;
        inventory.OnInventoryOpened += OnInvOpened;
    }

    /// <summary>
    /// Order matters here. The inventory id needs Pos, and BlockAccess must be assigned before
    /// RunOculusChecksForCompletion, because that method walks blocks through it.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        inventory.Pos = Pos;
        // A core at 100, 50, 200 gets the id "blockentity-oculus-anchorinventoryid_rm-100/50/200".
        inventory.LateInitialize(OculusInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);
        // The infusion tick runs every 1000 ms on both sides, while the structure tick (500 ms),
        // the highlight tick (1000 ms) and the particle system exist on the client only.
        RegisterGameTickListener(OnInfusionTick, 1000);
        if (api.World.Side.IsClient()) { RegisterGameTickListener(OnGameTickMultiblockStructure, 500); }
        if (api.World.Side.IsClient()) { RegisterGameTickListener(OnGameTickHighlights, 1000); }
        if (api.World.Side.IsClient())
        {
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        // Fixed explosion radii in blocks. They are not saved, so each Initialize sets them again.
        BlastRadiusDamageBlock = 5;
        BlastRadiusDamageEntity = 6;
        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();

        // Caching accessor for the WalkBlocks scans in the completion check and in portal
        // placement and removal. Each scan calls Begin on it first.
        BlockAccess = api.World.GetCachingBlockAccessor(false, false);
        
        // Runs a first completion check at load. The method returns at once on the client.
        RunOculusChecksForCompletion(api.World, Pos);

        // Each entry of the block's multiblockStructures array is turned into a
        // MultiblockStructure, readied with InitForUse(0f) and stored for Interact. A block
        // without attributes leaves the list empty.
        if (this.Block.Attributes != null)
        {
            foreach (JsonObject jobj in this.Block.Attributes["multiblockStructures"].AsArray())
            {
                MultiblockStructure ms = jobj.AsObject<MultiblockStructure>(null);
                ms.InitForUse(0f);
                msPossibleList.Add(ms);
            }
        }
    }

    // info displayed in the hover over HUD text
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // A player without the magic-unlocked flag, either because the attribute is missing or
        // because it is false, sees one line and nothing else.
        if (forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") == false 
            || forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            return;
        }

        base.GetBlockInfo(forPlayer, dsc);
        // Counts the linked stations from 0 to 2, one for the essence provider and one for the
        // pedestal, and adds "(Full)" at 2.
        int ItemIndex = 0;

        if (ConnectedEssenceProviderPos != null) ItemIndex++;
        if (ConnectedOculusPedestalPos != null) ItemIndex++;
        if (ItemIndex >= 2)
        {
            dsc.AppendLine("Connected magic stations: " + ItemIndex.ToString() + " (Full)");
        } else
        {
            dsc.AppendLine("Connected magic stations: " + ItemIndex.ToString());
        }

        // The four blocks below cover every combination of the two links being null or set, so
        // exactly one runs. Each prints a separator, and the details appear only while the player
        // sneaks.
        if (ConnectedEssenceProviderPos != null && ConnectedOculusPedestalPos != null)
        {
            dsc.AppendLine("================================");

            if (forPlayer.Entity.Controls.Sneak == true)
            {
                if (ConnectedOculusPedestalPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedOculusPedestalPos, dsc);                    
                }
                if (ConnectedEssenceProviderPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
                }

                dsc.AppendLine("================================");
            }
        }

        // Provider linked but no pedestal. The provider position is tested against three station
        // types, and only a matching type prints its name, distance and position.
        if (ConnectedEssenceProviderPos != null && ConnectedOculusPedestalPos == null)
        {
            dsc.AppendLine("================================");

            if (forPlayer.Entity.Controls.Sneak == true)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-nooculuspedestal"));
                if (ConnectedEssenceProviderPos != null)
                {
                    BlockEntityStationObeliskRM bestonebeacon = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                    if (bestonebeacon != null)
                    {
                        dsc.AppendLine("  [ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)).GetPlacedBlockName(Api.World, 
                            new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)))
                            + " ] " + Math.Round(ConnectedEssenceProviderPos.DistanceTo(Pos.AsVec3i), 1) + "m");
                        // Coordinates are shown relative to the map centre on X and Z. On a map
                        // 1024000 wide, X 512100 shows as 100, and Y is shown unchanged.
                        dsc.AppendLine(Lang.Get("    - Position: ") + (ConnectedEssenceProviderPos.X - (Api.World.BlockAccessor.MapSizeX/2)) + ", " + (ConnectedEssenceProviderPos.Y) + ", " + (ConnectedEssenceProviderPos.Z - (Api.World.BlockAccessor.MapSizeZ/2)) );
                    }
                    BlockEntityStationCelestialPrismRM bluestoneplinth = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                    if (bluestoneplinth != null)
                    {
                        dsc.AppendLine("  [ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)).GetPlacedBlockName(Api.World, 
                            new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)))
                            + " ] " + Math.Round(ConnectedEssenceProviderPos.DistanceTo(Pos.AsVec3i), 1) + "m");
                        dsc.AppendLine(Lang.Get("    - Position: ") + (ConnectedEssenceProviderPos.X - (Api.World.BlockAccessor.MapSizeX/2)) + ", " + (ConnectedEssenceProviderPos.Y) + ", " + (ConnectedEssenceProviderPos.Z - (Api.World.BlockAccessor.MapSizeZ/2)) );
                    }
                    BlockEntityStationDevouringVoidRM voidstone = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                    if (voidstone != null)
                    {
                        dsc.AppendLine("  [ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)).GetPlacedBlockName(Api.World,
                            new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)))
                            + " ] " + Math.Round(ConnectedEssenceProviderPos.DistanceTo(Pos.AsVec3i), 1) + "m");
                        dsc.AppendLine(Lang.Get("    - Position: ") + (ConnectedEssenceProviderPos.X - (Api.World.BlockAccessor.MapSizeX/2)) + ", " + (ConnectedEssenceProviderPos.Y) + ", " + (ConnectedEssenceProviderPos.Z - (Api.World.BlockAccessor.MapSizeZ/2)) );
                    }
                }
                dsc.AppendLine("================================");
            }
        }
        // Pedestal linked but no provider. The pedestal's name, distance and position are shown,
        // followed by the missing-generator message.
        if (ConnectedEssenceProviderPos == null && ConnectedOculusPedestalPos != null)
        {
            dsc.AppendLine("================================");

            if (forPlayer.Entity.Controls.Sneak == true)
            {
                if (ConnectedOculusPedestalPos != null)
                {
                    dsc.AppendLine("  [ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedOculusPedestalPos.X, ConnectedOculusPedestalPos.Y, ConnectedOculusPedestalPos.Z)).GetPlacedBlockName(Api.World, 
                    new BlockPos(ConnectedOculusPedestalPos.X, ConnectedOculusPedestalPos.Y, ConnectedOculusPedestalPos.Z))) 
                    + " ] " + Math.Round(ConnectedOculusPedestalPos.DistanceTo(Pos.AsVec3i), 1) + "m");
                    dsc.AppendLine(Lang.Get("    - Position: ") + (ConnectedOculusPedestalPos.X - (Api.World.BlockAccessor.MapSizeX/2)) + ", " + (ConnectedOculusPedestalPos.Y) + ", " + (ConnectedOculusPedestalPos.Z - (Api.World.BlockAccessor.MapSizeZ/2)) );
                }
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-noessencegenerator"));
                dsc.AppendLine("================================");
            }
        }
        // With neither link set, only the two "missing" messages appear, and only while sneaking.
        if (ConnectedEssenceProviderPos == null && ConnectedOculusPedestalPos == null)
        {
            dsc.AppendLine("================================");

            if (forPlayer.Entity.Controls.Sneak == true)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-nooculuspedestal"));
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-noessencegenerator"));
                dsc.AppendLine("================================");
            }
        }

        dsc.AppendLine(" ");
        // CompletedOculus is checked first, so a fully built oculus never shows the frame text.
        // Otherwise the frame flag chooses between the complete and incomplete frame messages.
        if (CompletedOculus == true)
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-structurecomplete"));
        } else
        {
            if (MultiblockStructureComplete == true)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-framecomplete"));
            } else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-frameincomplete"));
                // The hint points at OnPlayerRightClick, which toggles the highlights only while
                // the frame is incomplete.
                if (Api.World.Side.IsClient() && MultiblockStructureComplete == false)
                {
                    IPlayer player = capi.World.Player;
                    dsc.AppendLine("[Right-Click] to show missing/wrong blocks.");
                    dsc.AppendLine(" ");
                }
            }
        }

        // A line is added only when no pedestal is linked.
        if (ConnectedOculusPedestalPos != null)
        {
        } else
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-missingpedestal"));
        }

        if (ConnectedEssenceProviderPos != null)
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-hasessencegenerator"));
        } else
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-missingessencegenerator"));
        }
        dsc.AppendLine(" ");
        dsc.AppendLine("Check the pedestal for more info.");
    }

    /// <summary>
    /// Writes one station's localized name and distance in metres, rounded to 0.1, then its
    /// centre-relative position, using font markup for colour. A null position writes nothing.
    /// </summary>
    public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
    {
        if (posIn != null)
        {
            dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z)).GetPlacedBlockName(Api.World, 
            new BlockPos(posIn.X, posIn.Y, posIn.Z)))
            + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
            dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position")
            + ": <font color=\"#99c9f9\">" + (posIn.X - (Api.World.BlockAccessor.MapSizeX/2)) + ", " + (posIn.Y) + ", " + (posIn.Z - (Api.World.BlockAccessor.MapSizeZ/2)) + "</font>");
        }
    }

    /// <summary>
    /// Reads back everything ToTreeAttributes wrote. The power status defaults to "incomplete" and
    /// the next ingredient to "game:rot" when their keys are absent.
    /// </summary>
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        // Api is null while the block entity is loaded before Initialize, so resolving the item
        // stacks against the world is skipped then.
        if (Api != null)
        {
            Inventory.AfterBlocksLoaded(Api.World);
        }

        RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm");
        RunestoneTierRecipe = tree.GetInt("blockentity-oculusanchor-runestonetier-recipe_rm");
        //vec3i 
        ConnectedOculusPedestalPos = tree.GetVec3i("blockentity-oculuscore-connectedoculuspedestal-blockpos_rm");
        MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm");
        PowerStatus = tree.GetString("blockentity-oculusanchor-powerstatus_rm", EOculusCorePowerStatus.incomplete.ToString());
        CompletedOculus = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull");
        WrongItemCounter = tree.GetInt("wrongitemcounter");
        CraftingRecipePaused = tree.GetBool("blockentity-oculusanchor-craftingrecipepaused_rm");
        NextIngredientInRecipe = tree.GetString("blockentity-oculusanchor-nextingredient_rm", "game:rot");
        RequireEssenceNeutral = tree.GetBool("blockentity-oculusanchor-requireessenceneutral_rm");
        RequireEssenceLight = tree.GetBool("blockentity-oculusanchor-requireessencelight_rm");
        RequireEssenceDark = tree.GetBool("blockentity-oculusanchor-requireessencedark_rm");
        RequireEssenceNeutralAmount = tree.GetInt("blockentity-oculusanchor-requireessenceneutral-amount_rm");
        RequireEssenceLightAmount = tree.GetInt("blockentity-oculusanchor-requireessencelight-amount_rm");
        RequireEssenceDarkAmount = tree.GetInt("blockentity-oculusanchor-requireessencedark-amount_rm");
        RequiredEssenceType = tree.GetString("blockentity-oculusanchor-requiredessencetype_rm");
        RequiredEssenceAmount = tree.GetInt("blockentity-oculusanchor-requiredessenceamount_rm");
        OutputItemId = tree.GetString("blockentity-oculusanchor-outputitemid_rm");
        OutputBlockId = tree.GetString("blockentity-oculusanchor-outputblockid_rm");
        OutputAmount = tree.GetInt("blockentity-oculusanchor-outputamount_rm");

        // The ingredient dictionaries are rebuilt only when the current ones are null or empty, so
        // a recipe already in memory is not replaced from the tree.
        if (IngredientItems == null || IngredientItems.Count == 0)
        {
            List<string> testarray1key = new List<string>();
            List<string> testarray1value = new List<string>();
            if(tree.GetString("testarray1key") != null 
            && tree.GetString("testarray1value") != null)
            {
                testarray1key = tree.GetString("testarray1key").Split(',').ToList();
                testarray1value = tree.GetString("testarray1value").Split(',').ToList();
                // Keys and values are zipped by position, and the shorter list sets the length.
                // Keys "ingredientslot1,ingredientslot2" with values "game:stick,game:flint" give
                // two entries, and ToDictionary throws on a repeated key.
                if (testarray1key.Zip(testarray1value, (x,y) => new { key = x, value = y}).ToDictionary(x => x.key, x => new AssetLocation(x.value)).Count > 0)
                {
                    IngredientItems = testarray1key.Zip(testarray1value, (x,y) => new { key = x, value = y}).ToDictionary(x => x.key, x => new AssetLocation(x.value)); 
                }
            }          
        }
        if (IngredientAmounts == null || IngredientAmounts.Count == 0)
        {
            List<string> testarray2key = new List<string>();
            List<string> testarray2value = new List<string>();
            if(tree.GetString("testarray2key") != null 
            && tree.GetString("testarray2value") != null)
            {
                testarray2key = tree.GetString("testarray2key").Split(',').ToList();
                testarray2value = tree.GetString("testarray2value").Split(',').ToList();
                // Values pass through int.Parse, so a value that is not a number throws here. The
                // values "4,2" give the amounts 4 and 2.
                if (testarray2key.Zip(testarray2value, (x,y) => new { key = x, value = y}).ToDictionary(x => x.key, x => int.Parse(x.value)).Count > 0)
                {
                    IngredientAmounts = testarray2key.Zip(testarray2value, (x, y) => new { key = x, value = y}).ToDictionary(x => x.key, x => int.Parse(x.value));
                }
            }
        }
    }

    /// <summary>
    /// Writes the inventory as a subtree under "inventory" plus one key per property.
    /// FromTreeAttributes reads the same keys back.
    /// </summary>
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        ITreeAttribute inventoryTree = new TreeAttribute();
        inventory.ToTreeAttributes(inventoryTree);
        tree["inventory"] = inventoryTree;

        tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);
        tree.SetInt("blockentity-oculusanchor-runestonetier-recipe_rm", RunestoneTierRecipe);
        if (ConnectedOculusPedestalPos != null)
        {
            //vec3i 
            tree.SetVec3i("blockentity-oculuscore-connectedoculuspedestal-blockpos_rm", ConnectedOculusPedestalPos);
        }
        tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);
        tree.SetString("blockentity-oculusanchor-powerstatus_rm", PowerStatus);
        tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull", CompletedOculus);
        tree.SetInt("wrongitemcounter", WrongItemCounter);
        tree.SetBool("blockentity-oculusanchor-craftingrecipepaused_rm", CraftingRecipePaused);
        tree.SetString("blockentity-oculusanchor-nextingredient_rm", NextIngredientInRecipe);
        tree.SetBool("blockentity-oculusanchor-requireessenceneutral_rm", RequireEssenceNeutral);
        tree.SetBool("blockentity-oculusanchor-requireessencelight_rm", RequireEssenceLight);
        tree.SetBool("blockentity-oculusanchor-requireessencedark_rm", RequireEssenceDark);
        tree.SetInt("blockentity-oculusanchor-requireessenceneutral-amount_rm", RequireEssenceNeutralAmount);
        tree.SetInt("blockentity-oculusanchor-requireessencelight-amount_rm", RequireEssenceLightAmount);
        tree.SetInt("blockentity-oculusanchor-requireessencedark-amount_rm", RequireEssenceDarkAmount);
        tree.SetString("blockentity-oculusanchor-requiredessencetype_rm", RequiredEssenceType);
        tree.SetInt("blockentity-oculusanchor-requiredessenceamount_rm", RequiredEssenceAmount);
        tree.SetString("blockentity-oculusanchor-outputitemid_rm", OutputItemId);
        tree.SetString("blockentity-oculusanchor-outputblockid_rm", OutputBlockId);
        tree.SetInt("blockentity-oculusanchor-outputamount_rm", OutputAmount);

        // The joined ingredient strings are written only while both dictionaries hold entries and
        // slot 0 holds an item.
        if (IngredientItems != null && IngredientItems.Count > 0 
        && IngredientAmounts != null && IngredientAmounts.Count > 0 
        && !inventory[0].Empty)
        {
            string testarray1k = "";
            string testarray1v = "";
            string testarray2k = "";
            string testarray2v = "";

            // Each entry is appended with a trailing comma that is trimmed afterwards.
            // {ingredientslot1: game:stick, ingredientslot2: game:flint} becomes the keys
            // "ingredientslot1,ingredientslot2" and the values "game:stick,game:flint".
            foreach (var dict in IngredientItems)
            {
                testarray1k = testarray1k + dict.Key + ",";
                testarray1v = testarray1v + dict.Value + ",";
            }
            foreach (var dict in IngredientAmounts)
            {
                testarray2k = testarray2k + dict.Key + ",";
                testarray2v = testarray2v + dict.Value + ",";
            }
            if (!testarray1k.Equals("") && !testarray1v.Equals("") && !testarray2k.Equals("") && !testarray2v.Equals(""))
            {
                testarray1k = testarray1k.TrimEnd(',');
                testarray1v = testarray1v.TrimEnd(',');
                testarray2k = testarray2k.TrimEnd(',');
                testarray2v = testarray2v.TrimEnd(',');
                tree.SetString("testarray1key", testarray1k);
                tree.SetString("testarray1value", testarray1v);
                tree.SetString("testarray2key", testarray2k);
                tree.SetString("testarray2value", testarray2v);
            }
        }
    }

    private void OnInvOpened(IPlayer player)
    {
    }

    /// <summary>
    /// Disposes the dialog and marks the chunk modified so that the block is redrawn.
    /// </summary>
    private void OnInventoryClosed(IPlayer player)
    {
        invDialog?.Dispose();
        invDialog = null;

        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified(); // Redraw in case inventory emptied
    }

    /// <summary>
    /// Fetches the block again so that the facing read from Block.LastCodePart is current, then
    /// marks the entity dirty. It asks for a redraw only on the server side.
    /// </summary>
    private void OnSlotModified(int slot)
    {
        Block = Api.World.BlockAccessor.GetBlock(Pos);
        MarkDirty(Api.Side == EnumAppSide.Server);
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified(); // Redraw in case inventory emptied
    }

    public int getInventoryStackLimit()
    {
        return 64;
    }

    /// <summary>
    /// Blocked players get a message. A resonator in the right hand skips everything, and the
    /// method always returns false.
    /// </summary>
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") == false 
            || byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
        {
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }

        if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM) { return false;}

        // On the client, while the frame is incomplete, each click toggles the highlights. The
        // first click calls Interact and shows them, and the next click clears them.
        if (Api.World.Side.IsClient() && MultiblockStructureComplete == false)
        {
            if (CanSeeMissingBlocks == true && msHighlighted != null)
            {
                msHighlighted?.ClearHighlights(Api.World, byPlayer);
                msHighlighted = null;
                CanSeeMissingBlocks = false;
            } else 
            {
                Interact(byPlayer,true);
                CanSeeMissingBlocks = true;
            }
        }
        return false;
    }

    private void SetDialogValues(ITreeAttribute dialogTree)
    {}

    #region Functional Methods

    /// <summary>
    /// Clears the portal blocks and sends a disconnect effect to each linked station before the
    /// base removal runs.
    /// </summary>
    public override void OnBlockRemoved()
    {
        BlockPos posblock1 = Pos.AddCopy(-1, -1, 0);
        BlockPos posblock2 = Pos.AddCopy(1, -3, 0);
        if (Block.LastCodePart(0).Equals("north") || Block.LastCodePart(0).Equals("south"))
        {
            posblock1 = Pos.AddCopy(-1, -1, 0);
            posblock2 = Pos.AddCopy(1, -3, 0);
        }
        if (Block.LastCodePart(0).Equals("east") || Block.LastCodePart(0).Equals("west"))
        {
            posblock1 = Pos.AddCopy(0, -1, -1);
            posblock2 = Pos.AddCopy(0, -3, 1);
        }
        RunOculusPortalBlockPlacementRemove(Api.World, Pos);

        if (ConnectedOculusPedestalPos != null)
        {
            RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusPedestalPos.AsBlockPos, 
            Convert.ToSingle(3), EParticleSpellEffects.toolresonatordisconnect.ToString());
        }
        if (ConnectedEssenceProviderPos != null)
        {
            RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 
            Convert.ToSingle(3), EParticleSpellEffects.toolresonatordisconnect.ToString());
        }

        base.OnBlockRemoved();
    }

    /// <summary>
    /// When the pedestal's block entity still exists, it plays a disconnect effect, drops its link
    /// back to this core and syncs it, so the pedestal does not keep a stale core position.
    /// </summary>
    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        if (ConnectedOculusPedestalPos != null)
        {
            BlockEntityStationOculusPedestalRM oculuspedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
            if (oculuspedestal != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusPedestalPos.AsBlockPos, 
                Convert.ToSingle(3), EParticleSpellEffects.toolresonatordisconnect.ToString());
                oculuspedestal.ConnectedOculusCorePos = null;
                oculuspedestal.MarkDirty(true);
            }
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
    }

    #endregion

    #region Gui, Packets

    /// <summary>
    /// On the client, the close packet shuts this inventory for the local player and disposes the
    /// dialog.
    /// </summary>
    public override void OnReceivedServerPacket(int packetid, byte[] data)
    {
        if (packetid == (int)EnumBlockStovePacket.CloseGUI)
        {
            (Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);

            invDialog?.TryClose();
            invDialog?.Dispose();
            invDialog = null;
        }
    }

    #endregion

    #region Highlighting, Building logic

    /// <summary>
    /// Picks the structure definition with the fewest wrong blocks, reports and highlights them,
    /// and returns false. On a complete match it returns true only when the active hotbar slot is
    /// empty. msPossibleList must hold at least one definition, because index 0 is read afterwards.
    /// </summary>
    public bool Interact(IPlayer byPlayer, bool preferThis)
    {
        // Restarts the countdown that OnGameTickHighlights uses to clear the highlights about 11
        // seconds later.
        IsTimerForHighlightResetRunning = true;
        TimerForHighlightReset = 0;

        int[] incompleteToCount = new int[msPossibleList.Count];

        int missingBlockIndex = 0;
        BlockPos startPos = Pos;

        int[] incompleteCounter = new int[msPossibleList.Count];
        
        for (int i = 0; i < msPossibleList.Count; i++)
        {
            int incompleteCounterTemp = 0;
            // Each definition reports a returned count and a callback per wrong block. The
            // returned count chooses the structure, and the callback count is what the error
            // message shows.
            incompleteToCount[i] = msPossibleList[i].InCompleteBlockCount(Api.World, Pos, (haveBlock, wantLoc) =>
            {
                incompleteCounterTemp++;
                
            });
            incompleteCounter[i] = incompleteCounterTemp;
        }
        int nearest = int.MaxValue;

        // The strict "<" keeps the first minimum. Counts {5, 2, 2} select index 1.
        for (int i = 0; i < msPossibleList.Count; i++)
        {
            if (incompleteToCount[i] < nearest)
            {
                nearest = incompleteToCount[i];
                missingBlockIndex = i;
            }
        }

        if (incompleteToCount[missingBlockIndex] > 0)
        {
            msHighlighted = msPossibleList[missingBlockIndex];
        }
        
        if (incompleteToCount[missingBlockIndex] > 0)
        {
            if (incompleteCounter[missingBlockIndex] > 0)
            {
                capi?.TriggerIngameError(this, "incomplete", Lang.Get("<strong>Incomplete oculus frame, {0} blocks are missing or wrong.</strong>", incompleteCounter[missingBlockIndex]));
            } 
            if (Api.Side == EnumAppSide.Client)
            {
                msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, startPos);
            }

            return false;
        }

        // The structure is complete; the result depends only on whether the active hotbar slot is
        // empty.
        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if (slot.Empty)
        {
            return true;
        }

        return false;
    }

    //helper method for converting (REPLACE_ME:wood-*) to (dravolor:wood-*)
    public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
    {
        // Collects the renames first and applies them afterwards, because BlockNumbers cannot
        // change while it is being enumerated. Codes for which WildCardReplace returns null stay
        // as they are.
        Dictionary<AssetLocation, AssetLocation> replacements = new Dictionary<AssetLocation, AssetLocation>();
        foreach (KeyValuePair<AssetLocation, int> blockNumber in ms.BlockNumbers)
        {
            AssetLocation newCode = WildcardUtil.WildCardReplace(blockNumber.Key, search, replace);
            if (newCode != null) replacements.Add(blockNumber.Key, newCode);
        }

        foreach (KeyValuePair<AssetLocation, AssetLocation> replacement in replacements)
        {
            ChangeKeyInDict(ms.BlockNumbers, replacement.Key, replacement.Value);
        }
    }

    /// <summary>
    /// Returns false when oldKey is absent. Otherwise the value moves to newKey and overwrites any
    /// entry already held there.
    /// </summary>
    public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
    {
        if (!dict.Remove(oldKey, out TValue value)) return false;

        dict[newKey] = value;
        return true;
    }

    /// <summary>
    /// Returning false keeps the block's default mesh.
    /// </summary>
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        return false;
    }

    #endregion Highlighting, Building logic

    #region Game Ticks

    /// <summary>
    /// We need this game tick for a few seconds to show the proper highlights.
    /// </summary>
    private void OnGameTickHighlights(float dt)
    {
        // Counts one per second only while the countdown runs. The count passes 10 on the eleventh
        // tick after Interact, which clears the highlights and stops the countdown.
        if (IsTimerForHighlightResetRunning == true)
        {
            TimerForHighlightReset++;
        }
        if (TimerForHighlightReset > 10)
        {
            if (Api.World.Side.IsClient() == true)
            {
                IPlayer player = capi.World.Player;
                msHighlighted?.ClearHighlights(Api.World, player);
                msHighlighted = null;
            }
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
        }
    }

    /// <summary>
    /// This is the highlight removal logic when the oculus is completed.
    /// </summary>
    private void OnGameTickMultiblockStructure(float dt)
    {
        // Every 500 ms on the client, clears any highlights once the frame is complete, so
        // finished structures do not stay marked.
        if (MultiblockStructureComplete == true)
        {
            if (Api.World.Side.IsClient() == true)
            {
                IPlayer player = capi.World.Player;
                msHighlighted?.ClearHighlights(Api.World, player);
                msHighlighted = null;
            }
        }
    }

    private void OnInfusionTick(float dt)
    {
        // Stamps the entity collision time with the world's elapsed milliseconds on every tick.
        lastEntityCollideMs = Api.World.ElapsedMilliseconds;

        // Without a provider link, the inherited nexus type is reset to "none".
        if (ConnectedEssenceProviderPos == null)
        {
            ConnectedNexusType = "none";  
        }

        // Runs on both sides, so the client keeps its own tier from the surrounding blocks.
        RunRunestoneCapUpdate(Api.World, Pos);

        if (Api.World.Side == EnumAppSide.Server)
        {
            if (IngredientItems != null)
            {
                // Server only. It takes the first recipe slot, in the order Enum.GetValues
                // returns, that IngredientItems contains. When that ingredient differs from
                // NextIngredientInRecipe, it stores it and rebuilds the pedestal mesh. The break
                // stops after the first slot found, changed or not.
                foreach (ESynthesisRecipeSlot ingrSlot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                {
                    if (IngredientItems.ContainsKey(ingrSlot.ToString()))
                    {
                        if (NextIngredientInRecipe == null 
                        || !NextIngredientInRecipe.Equals(IngredientItems[ingrSlot.ToString()].ToString()))
                        {
                            NextIngredientInRecipe = IngredientItems[ingrSlot.ToString()].ToString();
                            if (ConnectedOculusPedestalPos != null)
                            {
                                BlockEntityStationOculusPedestalRM oculuspedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                                if (oculuspedestal != null)
                                {
                                    oculuspedestal.GenInventoryMesh();
                                    oculuspedestal?.MarkDirty(true);
                                }
                            }
                            MarkDirty(true);
                        }
                        break;
                    }
                }
            }   
        }

        // The check returns at once on the client, and the client leaves the tick here.
        RunOculusChecksForCompletion(Api.World, Pos);
        if (Api.World.Side != EnumAppSide.Server) return;

        // A complete frame keeps its portal filled to match PowerStatus. Placement skips cells
        // that already carry the right variant.
        if (MultiblockStructureComplete == true)
        {
            RunOculusPortalBlockPlacement(Api.World, Pos, PowerStatus);

            // With no pedestal, a non-empty inventory is dropped in front of the frame, the recipe
            // pointer becomes "none", and the portal is rebuilt as "off".
            if (ConnectedOculusPedestalPos == null)
            {
                //if this oculus was missing its pedestal and it had a recipe interrupted by a missing pedestal, reset the items
                //this will remove the items, but the oculus will still be incomplete until placing the pedestal
                if (!inventory.Empty) 
                {
                    // The drop point sits three blocks below the core and two blocks along the
                    // facing axis. North gives (0, -3, +2) and east gives (-2, -3, 0), while an
                    // unknown facing keeps the core position.
                    BlockPos targetpos = Pos.AddCopy(0, 0, 0);
                    if (Block.LastCodePart(0).Equals("north"))
                    {
                        targetpos = Pos.AddCopy(0, -3, 2);
                    }
                    if (Block.LastCodePart(0).Equals("south"))
                    {
                        targetpos = Pos.AddCopy(0, -3, -2);
                    }
                    if (Block.LastCodePart(0).Equals("east"))
                    {
                        targetpos = Pos.AddCopy(-2, -3, 0);
                    }
                    if (Block.LastCodePart(0).Equals("west"))
                    {
                        targetpos = Pos.AddCopy(2, -3, 0);
                    }
                    NextIngredientInRecipe = "none";
                    inventory.DropAll(new Vec3d(targetpos.X + 0.5f, targetpos.Y + 0.5f, targetpos.Z + 0.5f), 0);
                    PowerStatus = EOculusCorePowerStatus.off.ToString();
                    // Removing first and then placing "off" replaces every portal cell, whatever
                    // variant it held before.
                    RunOculusPortalBlockPlacementRemove(Api.World, Pos);
                    RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.off.ToString());
                    MarkDirty(true);
                }   
            }
        } else
        {
            //if this oculus was missing its pedestal and it had a recipe interrupted by a missing pedestal, reset the items
            //this will remove the items, but the oculus will still be incomplete until placing the pedestal
            if (!inventory.Empty)
            {
                BlockPos targetpos = Pos.AddCopy(0, 0, 0);
                if (Block.LastCodePart(0).Equals("north"))
                {
                    targetpos = Pos.AddCopy(0, -3, 2);
                }
                if (Block.LastCodePart(0).Equals("south"))
                {
                    targetpos = Pos.AddCopy(0, -3, -2);
                }
                if (Block.LastCodePart(0).Equals("east"))
                {
                    targetpos = Pos.AddCopy(-2, -3, 0);
                }
                if (Block.LastCodePart(0).Equals("west"))
                {
                    targetpos = Pos.AddCopy(2, -3, 0);
                }
                NextIngredientInRecipe = "none";
                inventory.DropAll(new Vec3d(targetpos.X + 0.5f, targetpos.Y + 0.5f, targetpos.Z + 0.5f), 0);
                MarkDirty(true);
            }
            // The status guard makes the switch to "incomplete" and the portal removal happen
            // once, not on every tick.
            if (!PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()))
            {
                PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
                RunOculusPortalBlockPlacementRemove(Api.World, Pos);
                MarkDirty(true);
            }
        }
    }

    #endregion Game Ticks

    #region Essence & Portal Placement

    /// <summary>
    /// Finds the four pillar bases two blocks out on the frame's long axis and one block to each
    /// side. East and west swap the X and Z offsets.
    /// </summary>
    protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
    {
        BlockPos block1pos = pos.AddCopy(-2, 0, -1);
        BlockPos block2pos = pos.AddCopy(-2, 0, 1);
        BlockPos block3pos = pos.AddCopy(2, 0, -1);
        BlockPos block4pos = pos.AddCopy(2, 0, 1);
        if (Block.LastCodePart(0).Equals("north") || Block.LastCodePart(0).Equals("south"))
        {
            block1pos = pos.AddCopy(-2, 0, -1);
            block2pos = pos.AddCopy(-2, 0, 1);
            block3pos = pos.AddCopy(2, 0, -1);
            block4pos = pos.AddCopy(2, 0, 1);
        }
        if (Block.LastCodePart(0).Equals("east") || Block.LastCodePart(0).Equals("west"))
        {
            block1pos = pos.AddCopy(-1, 0, -2);
            block2pos = pos.AddCopy(1, 0, -2);
            block3pos = pos.AddCopy(-1, 0, 2);
            block4pos = pos.AddCopy(1, 0, 2);
        }

        // All four must be runestones, and all four must share one grade word. The check order is
        // mastercraft (3), then advanced (2), then basic (1). Three advanced and one basic give 0.
        if (world.BlockAccessor.GetBlock(new BlockPos(block1pos.X, block1pos.Y, block1pos.Z)) is BlockRunestoneRM 
        && world.BlockAccessor.GetBlock(new BlockPos(block2pos.X, block2pos.Y, block2pos.Z)) is BlockRunestoneRM
        && world.BlockAccessor.GetBlock(new BlockPos(block3pos.X, block3pos.Y, block3pos.Z)) is BlockRunestoneRM
        && world.BlockAccessor.GetBlock(new BlockPos(block4pos.X, block4pos.Y, block4pos.Z)) is BlockRunestoneRM)
        {
            if (world.BlockAccessor.GetBlock(new BlockPos(block1pos.X, block1pos.Y, block1pos.Z)).Code.Path.Contains("mastercraft")
            && world.BlockAccessor.GetBlock(new BlockPos(block2pos.X, block2pos.Y, block2pos.Z)).Code.Path.Contains("mastercraft")
            && world.BlockAccessor.GetBlock(new BlockPos(block3pos.X, block3pos.Y, block3pos.Z)).Code.Path.Contains("mastercraft")
            && world.BlockAccessor.GetBlock(new BlockPos(block4pos.X, block4pos.Y, block4pos.Z)).Code.Path.Contains("mastercraft"))
            {
                RunestoneTierCaps = 3;
            }

            else if (world.BlockAccessor.GetBlock(new BlockPos(block1pos.X, block1pos.Y, block1pos.Z)).Code.Path.Contains("advanced")
            && world.BlockAccessor.GetBlock(new BlockPos(block2pos.X, block2pos.Y, block2pos.Z)).Code.Path.Contains("advanced")
            && world.BlockAccessor.GetBlock(new BlockPos(block3pos.X, block3pos.Y, block3pos.Z)).Code.Path.Contains("advanced")
            && world.BlockAccessor.GetBlock(new BlockPos(block4pos.X, block4pos.Y, block4pos.Z)).Code.Path.Contains("advanced"))
            {
                RunestoneTierCaps = 2;
            }

            else if (world.BlockAccessor.GetBlock(new BlockPos(block1pos.X, block1pos.Y, block1pos.Z)).Code.Path.Contains("basic")
            && world.BlockAccessor.GetBlock(new BlockPos(block2pos.X, block2pos.Y, block2pos.Z)).Code.Path.Contains("basic")
            && world.BlockAccessor.GetBlock(new BlockPos(block3pos.X, block3pos.Y, block3pos.Z)).Code.Path.Contains("basic")
            && world.BlockAccessor.GetBlock(new BlockPos(block4pos.X, block4pos.Y, block4pos.Z)).Code.Path.Contains("basic"))
            {
                RunestoneTierCaps = 1;
            }

            else
            {
                RunestoneTierCaps = 0;
            }
        }
        else
        {
            RunestoneTierCaps = 0;
        }
    }

    /// <summary>
    /// This is to determine if the check for completion small processes.
    /// </summary>
    protected void RunOculusChecksForCompletion(IWorldAccessor world, BlockPos pos)
    {
        // Server only. Each call rebuilds the layout from Pos and the facing, then updates both
        // completion flags.
        if (world.Api.Side == EnumAppSide.Server)
        {
            if (pos != null)
            {

                // North/south layout: pillars at x±2, z±1; frame sides at x±2, y -1 to -3; frame
                // top at y -4, x -1 to 1; frame pieces beside the core at x±1; the opening runs
                // from (-1, -1) to (1, -3).
                BlockPos blockpillarbottom1NSEW = pos.AddCopy(-2, 0, -1);
                BlockPos blockpillarbottom2NSEW = pos.AddCopy(-2, 0, 1);
                BlockPos blockpillarbottom3NSEW = pos.AddCopy(2, 0, -1);
                BlockPos blockpillarbottom4NSEW = pos.AddCopy(2, 0, 1);
                bool boolpillarcombined = false;

                BlockPos blockframe1NSEW = pos.AddCopy(2, -4, 1);
                BlockPos blockframe2NSEW = pos.AddCopy(-2, -3, 0);
                BlockPos blockframe3NSEW = pos.AddCopy(-2, -2, 0);
                BlockPos blockframe4NSEW = pos.AddCopy(-2, -1, 0);
                BlockPos blockframe5NSEW = pos.AddCopy(2, -3, 0);
                BlockPos blockframe6NSEW = pos.AddCopy(2, -2, 0);
                BlockPos blockframe7NSEW = pos.AddCopy(2, -1, 0);
                BlockPos blockframe8NSEW = pos.AddCopy(1, 0, 0);
                BlockPos blockframe9NSEW = pos.AddCopy(-1, 0, 0);
                bool boolframecombined = false;

                BlockPos blockframetop1NSEW = pos.AddCopy(-1, -4, 0);
                BlockPos blockframetop2NSEW = pos.AddCopy(0, -4, 0);
                BlockPos blockframetop3NSEW = pos.AddCopy(1, -4, 0);

                BlockPos blockportalcorner1NSEW = pos.AddCopy(-1, -1, 0);
                BlockPos blockportalcorner2NSEW = pos.AddCopy(1, -3, 0);

                BlockPos blockportal1aNSEW = pos.AddCopy(-1, -1, 0);
                BlockPos blockportal2aNSEW = pos.AddCopy(0, -1, 0);
                BlockPos blockportal2bNSEW = pos.AddCopy(1, -1, 0);
                BlockPos blockportal3aNSEW = pos.AddCopy(-1, -2, 0);
                BlockPos blockportal3bNSEW = pos.AddCopy(0, -2, 0);
                BlockPos blockportal3cNSEW = pos.AddCopy(1, -2, 0);
                BlockPos blockportal4aNSEW = pos.AddCopy(-1, -3, 0);
                BlockPos blockportal4bNSEW = pos.AddCopy(0, -3, 0);
                BlockPos blockportal4cNSEW = pos.AddCopy(1, -3, 0);

                // The individual portal cell positions shift one block on Z (north -1, south +1).
                // The corner pair used for the opening scan does not shift.
                if (Block.LastCodePart(0).Equals("north") || Block.LastCodePart(0).Equals("south"))
                {
                    int heightmodifier = 0;
                    if (Block.LastCodePart(0).Equals("north"))
                    {
                        heightmodifier = -1;
                    }
                    if (Block.LastCodePart(0).Equals("south"))
                    {
                        heightmodifier = 1;
                    }
                    blockportalcorner1NSEW = pos.AddCopy(-1, -1, 0);
                    blockportalcorner2NSEW = pos.AddCopy(1, -3, 0);

                    blockpillarbottom1NSEW = pos.AddCopy(-2, 0, -1);
                    blockpillarbottom2NSEW = pos.AddCopy(-2, 0, 1);
                    blockpillarbottom3NSEW = pos.AddCopy(2, 0, -1);
                    blockpillarbottom4NSEW = pos.AddCopy(2, 0, 1);

                    blockframetop1NSEW = pos.AddCopy(-1, -4, 0);
                    blockframetop2NSEW = pos.AddCopy(0, -4, 0);
                    blockframetop3NSEW = pos.AddCopy(1, -4, 0);

                    blockframe1NSEW = pos.AddCopy(2, -4, 1);
                    blockframe2NSEW = pos.AddCopy(-2, -3, 0);
                    blockframe3NSEW = pos.AddCopy(-2, -2, 0);
                    blockframe4NSEW = pos.AddCopy(-2, -1, 0);
                    blockframe5NSEW = pos.AddCopy(2, -3, 0);
                    blockframe6NSEW = pos.AddCopy(2, -2, 0);
                    blockframe7NSEW = pos.AddCopy(2, -1, 0);
                    blockframe8NSEW = pos.AddCopy(1, 0, 0);
                    blockframe9NSEW = pos.AddCopy(-1, 0, 0);

                    blockportal1aNSEW = pos.AddCopy(-1, -1, 0 + heightmodifier);
                    blockportal2aNSEW = pos.AddCopy(0, -1, 0 + heightmodifier);
                    blockportal2bNSEW = pos.AddCopy(1, -1, 0 + heightmodifier);
                    blockportal3aNSEW = pos.AddCopy(-1, -2, 0 + heightmodifier);
                    blockportal3bNSEW = pos.AddCopy(0, -2, 0 + heightmodifier);
                    blockportal3cNSEW = pos.AddCopy(1, -2, 0 + heightmodifier);
                    blockportal4aNSEW = pos.AddCopy(-1, -3, 0 + heightmodifier);
                    blockportal4bNSEW = pos.AddCopy(0, -3, 0 + heightmodifier);
                    blockportal4cNSEW = pos.AddCopy(1, -3, 0 + heightmodifier);
                }
                // East/west uses the same layout with X and Z swapped, and the cell shift is +1
                // for east and -1 for west on X.
                if (Block.LastCodePart(0).Equals("east") || Block.LastCodePart(0).Equals("west"))
                {
                    int widthmodifier = 0;
                    if (Block.LastCodePart(0).Equals("east"))
                    {
                        widthmodifier = 1;
                    }
                    if (Block.LastCodePart(0).Equals("west"))
                    {
                        widthmodifier = -1;
                    }
                    blockportalcorner1NSEW = pos.AddCopy(0, -1, -1);
                    blockportalcorner2NSEW = pos.AddCopy(0, -3, 1);

                    blockpillarbottom1NSEW = pos.AddCopy(-1, 0, -2);
                    blockpillarbottom2NSEW = pos.AddCopy(1, 0, -2);
                    blockpillarbottom3NSEW = pos.AddCopy(-1, 0, 2);
                    blockpillarbottom4NSEW = pos.AddCopy(1, 0, 2);

                    blockframetop1NSEW = pos.AddCopy(0, -4, -1);
                    blockframetop2NSEW = pos.AddCopy(0, -4, 0);
                    blockframetop3NSEW = pos.AddCopy(0, -4, 1);

                    blockframe1NSEW = pos.AddCopy(1, -4, 2);
                    blockframe2NSEW = pos.AddCopy(0, -3, 2);
                    blockframe3NSEW = pos.AddCopy(0, -2, 2);
                    blockframe4NSEW = pos.AddCopy(0, -1, 2);
                    blockframe5NSEW = pos.AddCopy(0, -3, -2);
                    blockframe6NSEW = pos.AddCopy(0, -2, -2);
                    blockframe7NSEW = pos.AddCopy(0, -1, -2);
                    blockframe8NSEW = pos.AddCopy(0, 0, 1);
                    blockframe9NSEW = pos.AddCopy(0, 0, -1);

                    blockportal1aNSEW = pos.AddCopy(0 + widthmodifier, -1, -1);
                    blockportal2aNSEW = pos.AddCopy(0 + widthmodifier, -1, 0);
                    blockportal2bNSEW = pos.AddCopy(0 + widthmodifier, -1, 1);
                    blockportal3aNSEW = pos.AddCopy(0 + widthmodifier, -2, -1);
                    blockportal3bNSEW = pos.AddCopy(0 + widthmodifier, -2, 0);
                    blockportal3cNSEW = pos.AddCopy(0 + widthmodifier, -2, 1);
                    blockportal4aNSEW = pos.AddCopy(0 + widthmodifier, -3, -1);
                    blockportal4bNSEW = pos.AddCopy(0 + widthmodifier, -3, 0);
                    blockportal4cNSEW = pos.AddCopy(0 + widthmodifier, -3, 1);
                }
                // The same pillar rule as RunRunestoneCapUpdate. Any tier from 1 to 3 satisfies
                // the pillar condition.
                if (world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom1NSEW.X, blockpillarbottom1NSEW.Y, blockpillarbottom1NSEW.Z)) is BlockRunestoneRM   //(-2, 0, -1);   //NORTH
                && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom2NSEW.X, blockpillarbottom2NSEW.Y, blockpillarbottom2NSEW.Z)) is BlockRunestoneRM     //(-2, 0, 1);    //SOUTH
                && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom3NSEW.X, blockpillarbottom3NSEW.Y, blockpillarbottom3NSEW.Z)) is BlockRunestoneRM     //(2, 0, -1);
                && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom4NSEW.X, blockpillarbottom4NSEW.Y, blockpillarbottom4NSEW.Z)) is BlockRunestoneRM)    //(2, 0, 1);
                {
                    if (world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom1NSEW.X, blockpillarbottom1NSEW.Y, blockpillarbottom1NSEW.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom2NSEW.X, blockpillarbottom2NSEW.Y, blockpillarbottom2NSEW.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom3NSEW.X, blockpillarbottom3NSEW.Y, blockpillarbottom3NSEW.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom4NSEW.X, blockpillarbottom4NSEW.Y, blockpillarbottom4NSEW.Z)).Code.Path.Contains("mastercraft"))
                    {
                        boolpillarcombined = true;
                        RunestoneTierCaps = 3;
                    }

                    else if (world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom1NSEW.X, blockpillarbottom1NSEW.Y, blockpillarbottom1NSEW.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom2NSEW.X, blockpillarbottom2NSEW.Y, blockpillarbottom2NSEW.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom3NSEW.X, blockpillarbottom3NSEW.Y, blockpillarbottom3NSEW.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom4NSEW.X, blockpillarbottom4NSEW.Y, blockpillarbottom4NSEW.Z)).Code.Path.Contains("advanced"))
                    {
                        boolpillarcombined = true;
                        RunestoneTierCaps = 2;
                    }

                    else if (world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom1NSEW.X, blockpillarbottom1NSEW.Y, blockpillarbottom1NSEW.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom2NSEW.X, blockpillarbottom2NSEW.Y, blockpillarbottom2NSEW.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom3NSEW.X, blockpillarbottom3NSEW.Y, blockpillarbottom3NSEW.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(blockpillarbottom4NSEW.X, blockpillarbottom4NSEW.Y, blockpillarbottom4NSEW.Z)).Code.Path.Contains("basic"))
                    {
                        boolpillarcombined = true;
                        RunestoneTierCaps = 1;
                    }

                    else
                    {
                        boolpillarcombined = false;
                        RunestoneTierCaps = 0;
                    }
                }
                else
                {
                    boolpillarcombined = false;
                    RunestoneTierCaps = 0;
                }

                // All eleven positions, three on top, six on the sides and two beside the core,
                // must be magic frame blocks.
                if (world.BlockAccessor.GetBlock(new BlockPos(blockframetop1NSEW.X, blockframetop1NSEW.Y, blockframetop1NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframetop2NSEW.X, blockframetop2NSEW.Y, blockframetop2NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframetop3NSEW.X, blockframetop3NSEW.Y, blockframetop3NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe2NSEW.X, blockframe2NSEW.Y, blockframe2NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe3NSEW.X, blockframe3NSEW.Y, blockframe3NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe4NSEW.X, blockframe4NSEW.Y, blockframe4NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe5NSEW.X, blockframe5NSEW.Y, blockframe5NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe6NSEW.X, blockframe6NSEW.Y, blockframe6NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe7NSEW.X, blockframe7NSEW.Y, blockframe7NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe8NSEW.X, blockframe8NSEW.Y, blockframe8NSEW.Z)) is BlockMultiblockMagicFrameRM
                && world.BlockAccessor.GetBlock(new BlockPos(blockframe9NSEW.X, blockframe9NSEW.Y, blockframe9NSEW.Z)) is BlockMultiblockMagicFrameRM)
                {
                    boolframecombined = true;
                }

                // The three-by-three opening must hold exactly 9 cells that are air or already
                // portal blocks. One stray block gives 8, and completion is not reached.
                bool boolportalplacement = false;
                int countportalairspaces = 0;
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(blockportalcorner1NSEW, blockportalcorner2NSEW, delegate(Block block, int x, int y, int z)
                {
                    if (block.Id == 0 || block is BlockStationOculusPortalRM)
                    {
                        countportalairspaces++;
                    }
                }, false);
                if (countportalairspaces == 9) boolportalplacement = true;

                // Reaching completion needs all four conditions. Once complete, only lost pillars,
                // a lost frame or a lost pedestal link undo it, and the opening is not checked
                // again.
                if (MultiblockStructureComplete == false)
                {
                    if (boolpillarcombined == true 
                        && boolframecombined == true 
                        && boolportalplacement == true 
                        && ConnectedOculusPedestalPos != null)
                    {
                        // A newly completed frame starts powered off, with "off" portal blocks
                        // placed.
                        PowerStatus = EOculusCorePowerStatus.off.ToString();
                        MultiblockStructureComplete = true;
                        RunOculusPortalBlockPlacement(world, pos, PowerStatus);
                        MarkDirty(true);
                    }
                } else
                {
                    if (boolpillarcombined == false 
                        || boolframecombined == false 
                        || ConnectedOculusPedestalPos == null)
                    {
                        PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
                        MultiblockStructureComplete = false;
                        RunOculusPortalBlockPlacementRemove(world, pos);
                        MarkDirty(true);
                    }
                }
                //split check for final completion based on only one variable, false only if no pillar or no frame/portal, OR missing pedestal
                //this is to prevent a visual bug where the portal remains on the multiblockstructure but the final completed status is false.
                if (CompletedOculus == false)
                {
                    // CompletedOculus also needs the pedestal block entity to be present. It is
                    // cleared when the frame flag or the pedestal link is gone, not when only the
                    // entity is missing.
                    if (MultiblockStructureComplete == true 
                        && ConnectedOculusPedestalPos != null)
                    {
                        BlockEntityStationOculusPedestalRM oculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                        if (oculusPedestal != null)
                        {
                            CompletedOculus = true;
                            MarkDirty(true);
                        }
                    }
                } else
                {
                    if (MultiblockStructureComplete == false 
                        || ConnectedOculusPedestalPos == null)
                    {
                        CompletedOculus = false;
                        MarkDirty(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is the logic to place the oculus gateway blocks.
    /// </summary>
    /// <param name="world"></param>
    /// <param name="pos"></param>
    /// <param name="powerstatusIn"></param>
    public void RunOculusPortalBlockPlacement(IWorldAccessor world, BlockPos pos, string powerstatusIn)
    {
        // The "incomplete" status places nothing, so callers remove the portal separately.
        if (powerstatusIn.Equals(EOculusCorePowerStatus.incomplete.ToString()))
        {
            return;
        } else
        {
            // The facing is the last part of the block code, such as "north", and becomes the end
            // of the portal block code.
            string orientation = Block.LastCodePart(0);

            BlockPos posblockTL = pos.AddCopy(-1, -1, 0);   
            BlockPos posblockBR = pos.AddCopy(1, -3, 0);
            if (Block.LastCodePart(0).Equals("north") || Block.LastCodePart(0).Equals("south"))
            {
                posblockTL = pos.AddCopy(-1, -1, 0);
                posblockBR = pos.AddCopy(1, -3, 0);
            }
            if (Block.LastCodePart(0).Equals("east") || Block.LastCodePart(0).Equals("west"))
            {
                posblockTL = pos.AddCopy(0, -1, -1);
                posblockBR = pos.AddCopy(0, -3, 1);
            }

            BlockAccess.Begin();
            // A cell that already holds the requested variant is skipped. The "on" test includes a
            // trailing "-", so "oculusportal-on-north" matches while
            // "oculusportal-onrequiresessenceneutral-north" does not.
            BlockAccess.WalkBlocks(posblockTL, posblockBR, delegate(Block block, int x, int y, int z)
            {
                if (powerstatusIn.Equals(EOculusCorePowerStatus.off.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.off.ToString()))
                {
                    return;
                }
                if (powerstatusIn.Equals(EOculusCorePowerStatus.on.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.on.ToString() + "-"))
                {
                    return;
                }
                if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    return;
                }
                if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    return;
                }
                if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    return;
                }
                if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()) 
                    && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    return;
                }

                // Only air and existing portal blocks are overwritten, so frame blocks or other
                // blocks inside the box stay.
                if (block.Id == 0 || block is BlockStationOculusPortalRM)
                {
                    // The block code is built from status and facing, for example status "off" and
                    // facing "north" give "dravolor:oculusportal-off-north". A block must be
                    // registered for every status and facing pair.
                    Block placingBlock = Api.World.GetBlock(new AssetLocation("dravolor:oculusportal-"+powerstatusIn+"-"+orientation));
                    BlockAccess.SetBlock(placingBlock.Id, new BlockPos(x, y, z));
                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                    // The portal block entity is built by hand, with its API, behaviors, position
                    // and a link back to this core, before it is spawned through the caching
                    // accessor.
                    BlockEntityStationOculusPortalRM blockEntity = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationOculusPortalRM.NAME) as BlockEntityStationOculusPortalRM;
                    blockEntity.Api = Api;
                    blockEntity.CreateBehaviors(placingBlock, world);
                    blockEntity.Pos = new BlockPos(x,y,z);
                    blockEntity.OculusAnchorPos = this.Pos.AsVec3i;
                    BlockAccess.SpawnBlockEntity(blockEntity);
                    BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
                    blockEntity.MarkDirty(true);
                }
            }, false);
            MarkDirty(true);
        }
    }

    /// <summary>
    /// This is the logic to remove gateway blocks.
    /// </summary>
    /// <param name="world"></param>
    /// <param name="pos"></param>
    public void RunOculusPortalBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
    {
        string orientation = Block.LastCodePart(0);

        // Covers the same box as placement. Air and portal cells become air and lose their block
        // entities, and any other block is left alone.
        BlockPos posblockTL = pos.AddCopy(-1, -1, 0);
        BlockPos posblockBR = pos.AddCopy(1, -3, 0);
        if (Block.LastCodePart(0).Equals("north") || Block.LastCodePart(0).Equals("south"))
        {
            posblockTL = pos.AddCopy(-1, -1, 0);
            posblockBR = pos.AddCopy(1, -3, 0);
        }
        if (Block.LastCodePart(0).Equals("east") || Block.LastCodePart(0).Equals("west"))
        {
            posblockTL = pos.AddCopy(0, -1, -1);
            posblockBR = pos.AddCopy(0, -3, 1);
        }

        BlockAccess.Begin();
        BlockAccess.WalkBlocks(posblockTL, posblockBR, delegate(Block block, int x, int y, int z)
        {
            if (block.Id == 0 || block is BlockStationOculusPortalRM)
            {
                BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
            }

        }, false);
        MarkDirty(true);
    }

    /// <summary>
    /// This is the processing to create an item or block using the oculus.
    /// </summary>
    /// <param name="worldIn"></param>
    /// <param name="specificspellIn"></param>
    public void RunOculusCreateSpecificGrimoire(IWorldAccessor worldIn, string specificspellIn)
    {
        // Spell codes missing from the spell table return without creating anything.
        if (!DravoLor.FullSpellDictionary.ContainsKey(specificspellIn))
        {
            return;
        }

        // The item code is "dravolor:grimoire-" followed by the spell code.
        ItemStack grimoire = new ItemStack(Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + specificspellIn)), 1);

        // With random attributes enabled, mana cost, cast time, duration and damage are drawn
        // between the config factors, taken as percentages, and stats, effect and range are copied
        // as they are.
        if (DravoLor.config.OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS == true)
        {
            int nmanacost = 0;
            float ncasttime = 0;
            float nduration = 0;
            float ndamage = 0;
            float nstats = 0;
            float neffect = 0;
            float nrange = 0;

            nmanacost = DravoLor.FullSpellDictionary[specificspellIn].ManaCost; 
            ncasttime = DravoLor.FullSpellDictionary[specificspellIn].CastTime;
            nduration = DravoLor.FullSpellDictionary[specificspellIn].Duration;
            ndamage = DravoLor.FullSpellDictionary[specificspellIn].Damage;
            nstats = DravoLor.FullSpellDictionary[specificspellIn].Stats;
            neffect = DravoLor.FullSpellDictionary[specificspellIn].Effect;
            nrange = DravoLor.FullSpellDictionary[specificspellIn].Range;

            Random rng1 = worldIn.Rand;
            Random rng2 = worldIn.Rand;
            Random rng3 = worldIn.Rand;
            Random rng4 = worldIn.Rand;
            Random rng5 = worldIn.Rand;

            // Integer division here. A cost of 20 with factors 90 and 110 gives Next(1800, 2200),
            // where the upper bound is exclusive, and a draw of 2000 / 100 gives 20.
            var modmanacost = rng1.Next((int)(nmanacost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG), (int)(nmanacost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG)) / 100;
            // The float base is scaled and cast to int for the draw, and the quotient is a float,
            // so fractions are kept. Example: cast time 1.5 with factors 90 and 110 gives
            // Next(135, 165), for instance 150, and 150 / 100 = 1.5.
            var modcasttime = rng2.Next((int)(ncasttime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG), (int)(ncasttime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG)) / 100f;
            // Duration and damage follow the same float scaling as cast time.
            var modduration = rng3.Next((int)(nduration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG), (int)(nduration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG)) / 100f;
            var moddamage = rng4.Next((int)(ndamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG), (int)(ndamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG)) / 100f;
            var modstats = nstats;
            var modeffect = neffect;
            var modrange = nrange;

            grimoire.Attributes.SetInt("itemstack-attribute-grimoire-manacost_rm", modmanacost);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-casttime_rm", modcasttime);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-duration_rm", modduration);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-damage_rm", moddamage);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-stats_rm", modstats);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-effect_rm", modeffect);
            grimoire.Attributes.SetFloat("itemstack-attribute-grimoire-range_rm", modrange);
        }
        // The grimoire spawns three blocks below the core's centre, with a sound audible within 16
        // blocks at volume 0.4.
        worldIn.SpawnItemEntity(grimoire, new Vec3d(Pos.X + 0.5f, Pos.Y + 0.5f - 3, Pos.Z + 0.5f));
        worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 16, 0.4f);

        // The inventory is emptied rather than dropped, and the portal switches back to its "off"
        // variant.
        inventory.Clear();
        PowerStatus = EOculusCorePowerStatus.off.ToString();
        RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.off.ToString());
    }

    /// <summary>
    /// This is another part of processing an item or block using the oculus.
    /// </summary>
    /// <param name="recipeIn"></param>
    public void RunOculusStartItemBlockCreationProcess(string recipeIn)
    {
        // The recipe key must exist, because the indexer throws otherwise. The dictionaries are
        // copied so that later changes leave the shared recipe table untouched.
        OculusRecipes recipe = DravoLor.OculusRecipes[recipeIn];

        OutputItemId = null;
        OutputBlockId = null;

        InputTotalTimeToCompleteRecipe = recipe.TotalTimeToCompleteRecipe;

        IngredientItems = new Dictionary<string, AssetLocation>(recipe.IngredientItems);
        IngredientAmounts = new Dictionary<string, int>(recipe.IngredientAmounts);
        // Optional ingredients are replaced only when the recipe defines them, otherwise the
        // earlier values stay.
        if (recipe.OptionalIngredientItems != null)
        {
            OptionalIngredientItems = new Dictionary<string, AssetLocation>(recipe.OptionalIngredientItems);
        }
        if (recipe.OptionalIngredientAmounts != null)
        {
            OptionalIngredientAmounts = new Dictionary<string, int>(recipe.OptionalIngredientAmounts);
        }
        RunestoneTierRecipe = recipe.RunestoneTier;
        RequiredEssenceType = recipe.RequiredEssenceType;
        RequiredEssenceAmount = recipe.RequiredEssenceAmount;

        OutputItemId = recipe.OutputItemId;
        OutputBlockId = recipe.OutputBlockId;

        OutputAmount = recipe.OutputAmount;

        // RequiredEssenceType must be non-null here. Only the amount for the matching essence is
        // set, and the Require flags stay as they were.
        if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
        {
            RequireEssenceNeutralAmount = RequiredEssenceAmount;
        }
        if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
        {
            RequireEssenceLightAmount = RequiredEssenceAmount;
        }
        if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
        {
            RequireEssenceDarkAmount = RequiredEssenceAmount;
        }

        // The recipe must hold ingredientslot1, which becomes the first ingredient the pedestal
        // shows before its mesh is rebuilt.
        NextIngredientInRecipe = IngredientItems[ESynthesisRecipeSlot.ingredientslot1.ToString()].ToString();
        if (ConnectedOculusPedestalPos != null)
        {
            BlockEntityStationOculusPedestalRM oculuspedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) 
            as BlockEntityStationOculusPedestalRM;
            
            if (oculuspedestal != null)
            {
                oculuspedestal.GenInventoryMesh();
                oculuspedestal.MarkDirty(true);
            }
        }
        MarkDirty(true);      
    }

    /// <summary>
    /// This is to reset oculus item creation back to default values.
    /// </summary>
    public void RunOculusResetItemBlockCreationProcess()
    {
        // Clears every recipe field, drops the inventory at the facing-based point and sets the
        // status to "off". The portal blocks are not replaced here.
        WrongItemCounter = 0;
        InputTotalTimeToCompleteRecipe = 0;
        IngredientItems = new Dictionary<string, AssetLocation>();
        IngredientAmounts = new Dictionary<string, int>();
        OptionalIngredientItems = new Dictionary<string, AssetLocation>();
        OptionalIngredientAmounts = new Dictionary<string, int>();
        RunestoneTierRecipe = 0;
        RequiredEssenceType = null;
        RequiredEssenceAmount = 0;
        OutputItemId = null;
        OutputBlockId = null;
        OutputAmount = 0;
        RequireEssenceNeutral = false;
        RequireEssenceNeutralAmount = 0;
        RequireEssenceLight = false;
        RequireEssenceLightAmount = 0;
        RequireEssenceDark = false;
        RequireEssenceDarkAmount = 0;

        BlockPos targetpos = Pos.AddCopy(0, 0, 0);
        if (Block.LastCodePart(0).Equals("north"))
        {
            targetpos = Pos.AddCopy(0, -3, 2);
        }
        if (Block.LastCodePart(0).Equals("south"))
        {
            targetpos = Pos.AddCopy(0, -3, -2);
        }
        if (Block.LastCodePart(0).Equals("east"))
        {
            targetpos = Pos.AddCopy(-2, -3, 0);
        }
        if (Block.LastCodePart(0).Equals("west"))
        {
            targetpos = Pos.AddCopy(2, -3, 0);
        }
        inventory.DropAll(new Vec3d(targetpos.X + 0.5f, targetpos.Y + 0.5f, targetpos.Z + 0.5f), 0);

        // "game:rot" matches the default that FromTreeAttributes uses.
        NextIngredientInRecipe = "game:rot";
        PowerStatus = EOculusCorePowerStatus.off.ToString();
        MarkDirty(true);
    }

    #endregion Essence & Portal Placement
    
    #region Oculus Recipe Processing

    /// <summary>
    /// This is to spawn a natural rift at the desired location.
    /// </summary>
    public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
    {
        // The rift is centred in the block and dies between dieIn and dieIn + 1 hours after now.
        // It is stored under the next id and then broadcast.
        Vec3d riftBlockPos = posIn.ToVec3d().Add(0.5, 0.5, 0.5);
        float riftSize = sizeIn;
        Rift rift = new Rift()
        {
            RiftId = RiftSys.NextRiftId,
            Position = riftBlockPos,
            Size = riftSize,
            SpawnedTotalHours = Api.World.Calendar.TotalHours,
            DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn
        };
        RiftSys.riftsById[rift.RiftId] = rift;

        RiftSys.BroadCastRifts(null);
    }

    /// <summary>
    /// Server only, and skipped when any land claim touches the blast area. Each config switch
    /// enables one blast: rock at radii 5 and 6, and entity at 6 and 7.
    /// </summary>
    public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (nearToClaimedLand(worldIn, posIn) == false)
            {
                if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS == true)        // Dynamic Config check
                {
                    (worldIn as IServerWorldAccessor).CreateExplosion(posIn, EnumBlastType.RockBlast, BlastRadiusDamageBlock, BlastRadiusDamageBlock + 1, 1);
                }
                if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES == true)      // Dynamic Config check
                {
                    (worldIn as IServerWorldAccessor).CreateExplosion(posIn, EnumBlastType.EntityBlast, BlastRadiusDamageEntity, BlastRadiusDamageEntity + 1, 1);
                }
            }
        }
    }

    public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Builds a cube of ±ceil(BlastRadiusDamageBlock) around the position, for example ±5. It
        // returns true on the first claim that intersects it and false when none does.
        int range = (int)Math.Ceiling(BlastRadiusDamageBlock);
        Cuboidi myClaim = new Cuboidi(
            posIn.AddCopy(-range, -range, -range),
            posIn.AddCopy(range, range, range)
            );

        // The cast to ICoreServerAPI means this runs only on the server.
        List<LandClaim> claims = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
        foreach (LandClaim value in claims)
        {
            if (value.Intersects(myClaim))
            {
                return true;
            }
        }

        return false;
    }

    #endregion Oculus Recipe Processing

    #region Helper Methods

    private void SendPlayerMessage(Entity entityIn, string messageIn)
    {
        // The packet is sent only from the client side, so a server call shows nothing.
        if (entityIn.World.Side.IsClient())
        {
            RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
        }
    }

    /// <summary>
    /// Trims every ingredient slot down to the amount the recipe asks for and drops the surplus at
    /// the facing-based point.
    /// </summary>
    public void RunCheckToSeeIfTooManyItemsWereConsumed()
    {
        if (!inventory[0].Empty)
        {
            // The recipe key is the second code part of the item in slot 0. For the code "a-b-c"
            // it is "b", and a key missing from the recipe table throws.
            string intakeItem = inventory[0].Itemstack.Collectible.FirstCodePart(1);
            OculusRecipes recipe = DravoLor.OculusRecipes[intakeItem];

            BlockPos targetpos = Pos.AddCopy(0, 0, 0);
            
            foreach (ItemSlot slot in inventory) 
            {
                int index = slot.Inventory.GetSlotId(slot);
                if (!slot.Empty && index > 0)
                {
                    // Slot index i maps to the enum value i - 1, so slot 1 is the first recipe
                    // slot. A filled slot whose name is missing from the recipe's
                    // IngredientAmounts throws at the lookup.
                    int recipeSlot = index - 1;
                    string currentSlotName = Enum.ToObject(typeof(ESynthesisRecipeSlot), recipeSlot).ToString();
                    var totalAmountInRecipe = recipe.IngredientAmounts[currentSlotName];
                    var totalAmount = slot.StackSize;
                    // Only a surplus is handled. A slot with 7 where the recipe needs 4 keeps 4,
                    // and a cloned stack of 3 spawns with zero velocity.
                    if (totalAmount > totalAmountInRecipe)
                    {
                        var amountToDrop = totalAmount - totalAmountInRecipe;
                        var itemStack = slot.Itemstack.Clone();
                        itemStack.StackSize = slot.StackSize - amountToDrop;
                        slot.Itemstack = itemStack;
                        slot.MarkDirty();

                        if (Block.LastCodePart(0).Equals("north"))
                        {
                            targetpos = Pos.AddCopy(0, -3, 2);
                        }
                        if (Block.LastCodePart(0).Equals("south"))
                        {
                            targetpos = Pos.AddCopy(0, -3, -2);
                        }
                        if (Block.LastCodePart(0).Equals("east"))
                        {
                            targetpos = Pos.AddCopy(-2, -3, 0);
                        }
                        if (Block.LastCodePart(0).Equals("west"))
                        {
                            targetpos = Pos.AddCopy(2, -3, 0);
                        }
                        MarkDirty(true);
                        
                        var itemStackSingular = slot.Itemstack.Clone();
                        itemStackSingular.StackSize = amountToDrop;
                        Api.World.SpawnItemEntity(itemStackSingular, new Vec3d(targetpos.X + 0.5f, targetpos.Y + 0.5f, targetpos.Z + 0.5f), new Vec3d(0,0,0));
                    }
                }
            }
        }
    }

    #endregion Helper Methods
}
