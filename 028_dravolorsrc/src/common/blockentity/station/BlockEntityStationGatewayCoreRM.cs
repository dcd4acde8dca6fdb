/*
 * Runs the top block of a five-by-five gateway ring. It checks that the frame, the chiseled frame,
 * four stairs and four runestones of one tier sit at fixed offsets below it, and it places or
 * clears portal blocks in the opening to match. A one-second tick works out the runestone tier and
 * completion on the server. Once the ring is whole and a pedestal is linked, it places the portal
 * and registers the gateway in DravoLor.FullGatewayDictionary, and it undoes both when
 * either condition fails. A half-second tick checks the pedestal back-link and sorts the essence
 * provider, which CalculateEssenceTravelCost and TryConsumeEssenceForGatewayTravel use to charge
 * each trip.
 */
namespace dravolor.src.common.blockentity.station;

using dravolor.src.client.dialog.stations;
using dravolor.src.common.block;
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.slot.nexus;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

public class BlockEntityStationGatewayCoreRM : BEMSEssenceConsumerRM
{
    static public new string NAME { get; } = "BlockEntityStationGatewayCoreRM";

    protected string GatewayCoreInventoryIDTextOnly { get; } = "gatewayinventoryid";
    private GuiDialogStationGatewaySystemRM? clientDialog;

    protected ModSystemRifts? RiftSys;

    /// <summary>
    /// Holds 0 when any of the four runestones is missing or the four differ in tier, otherwise 1
    /// for basic, 2 for advanced and 3 for mastercraft. RunRunestoneCapUpdate sets it every second,
    /// and CalculateEssenceTravelCost uses it to scale the distance divisor.
    /// </summary>
    public int RunestoneTierCaps { get; set; }
    /// <summary>
    /// Holds the name of an ELinkedEssenceProvider value (none, neutral, light or dark) as a
    /// string. Initialize sets it to none, and OnGameTick500 rewrites it from the provider block
    /// type. The code compares it with Equals, so it must hold a string before the ticks run.
    /// </summary>
    public string? CurrentLinkedEssenceProvider { get; set; }
    /// <summary>
    /// Position of the linked pedestal. OnGameTick500 keeps it only while that pedestal's
    /// ConnectedGatewayCorePos points back at this core and the pedestal's chunk is loaded. A null
    /// here makes RunGatewayChecksForCompletion take the portal down.
    /// </summary>
    public Vec3i? ConnectedGatewayPedestalPos { get; set; }
    /// <summary>
    /// True while every frame, stair and runestone check in RunGatewayChecksForCompletion passes.
    /// It ignores the pedestal.
    /// </summary>
    public bool MultiblockStructureComplete { get; set; }
    /// <summary>
    /// True only while MultiblockStructureComplete holds and a pedestal block entity is linked.
    /// Portal blocks exist in the opening only while this is set.
    /// </summary>
    public bool CompletedGateway { get; set; }
    /// <summary>
    /// Destination core of the next trip. The dimension is kept in
    /// CurrentDestinationGatewayDimension because Vec3i carries none. On the server, OnInfusionTick
    /// clears all three destination fields once the destination is gone from FullGatewayDictionary.
    /// </summary>
    public Vec3i? CurrentDestinationGatewayPos { get; set; }
    public int CurrentDestinationGatewayDimension { get; set; }
    public string? CurrentDestinationGatewayName { get; set; }
    /// <summary>
    /// Last computed cost. CalculateEssenceTravelCost leaves the value here before the global
    /// config modifier. TryConsumeEssenceForGatewayTravel then overwrites it with the scaled cost
    /// it actually charged.
    /// </summary>
    public int EssenceTravelCost { get; set; }
    /// <summary>
    /// The fields from Id to Locked are saved and restored under the keys testid1 to testid11, in
    /// this order. The two tree methods must keep the same key for each field.
    /// </summary>
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int PosX { get; set; }
    public int PosY { get; set; }
    public int PosZ { get; set; }
    public bool NeedsRunePosition { get; set; }
    public int RunePosition1 { get; set; }
    public int RunePosition2 { get; set; }
    public int RunePosition3 { get; set; }
    public int RunePosition4 { get; set; }
    public bool Locked { get; set; }
    /// <summary>
    /// Used in place of the travel distance, not as an essence amount, when the two cores are in
    /// different dimensions. Initialize sets it to 1000, so at runestone tier 3 a cross-dimension
    /// trip costs 1000 / 15 = 66 before any modifiers.
    /// </summary>
    public int CrossDimensionGatewayEssenceCost { get; set; }
    /// <summary>
    /// Index of the only slot. The slot factory in the constructor compares against it to give slot
    /// 0 the keystone slot type.
    /// </summary>
    public int SlotKeystone = 0;
    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "StationGatewayCoreContents";
    public virtual string DialogTitle => Lang.Get("Gateway Core");

    private BlockEntityAnimationUtil? animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
    public float EssenceProcessingItemCost { get; set; }
    /// <summary>
    /// Refreshed on every 500 ms tick and after each paid trip through
    /// GetConnectedProviderAvailableEssence.
    /// </summary>
    public float EssenceProviderAvailableEssenceAmount { get; set; }

    // SECTION - Block Explosion

    public double BlastRadiusDamageBlock { get; set; }
    public double BlastRadiusDamageEntity { get; set; }

    // !SECTION

    public long lastOwnPlayerCollideMs { get; private set; }
    public long lastEntityCollideMs { get; private set; }

    public int BaseEssenceTravelCost { get; set; }
    /// <summary>
    /// Blocks of travel per essence at runestone tier 1 or below. With the default 5, a 100-block
    /// trip costs 100 / 5 = 20 before modifiers.
    /// </summary>
    public int BaseTravelDistancePerEssence { get; set; }
    /// <summary>
    /// Interact starts this countdown. OnGameTickHighlights adds one to TimerForHighlightReset each
    /// second while it runs and clears the highlights once the count passes 10.
    /// </summary>
    public bool IsTimerForHighlightResetRunning { get; set; }
    public int TimerForHighlightReset { get; set; }

    /// <summary>
    /// Offsets are relative to the core, which sits in the middle of the top row of the ring (y 0),
    /// so every offset points down. For a north or south facing, the ring lies in the X-Y plane.
    /// Runestones take the side columns at x ±2 in rows y -1 and y -3, the frame takes the
    /// remaining ring cells, and the 3 by 3 opening holds the stairs in its corners and the portal
    /// cross in its middle.
    /// </summary>
    static private readonly List<Vec3i> GatewayRunestonesNorthSouth = new()
    {
        new Vec3i(-2, -1, 0),
        new Vec3i(-2, -3, 0),
        new Vec3i(2, -1, 0),
        new Vec3i(2, -3, 0)
    };

    /// <summary>
    /// Same layout as the north/south table with X moved onto Z, for cores facing east or west.
    /// </summary>
    static private readonly List<Vec3i> GatewayRunestonesEastWest = new()
    {
        new Vec3i(0, -1, -2),
        new Vec3i(0, -3, -2),
        new Vec3i(0, -1, 2),
        new Vec3i(0, -3, 2)
    };

    /// <summary>
    /// The six plain frame cells are beside the core on the top row, in the middle of each side
    /// column (y -2), and beside the chiseled cell on the bottom row. Any
    /// BlockMultiblockMagicFrameRM variant satisfies these cells.
    /// </summary>
    static private readonly List<Vec3i> GatewayFrameNorthSouth = new()
    {
        new Vec3i(-1, 0, 0),
        new Vec3i(1, 0, 0),
        new Vec3i(2, -2, 0),
        new Vec3i(-2, -2, 0),
        new Vec3i(1, -4, 0),
        new Vec3i(-1, -4, 0)
    };

    static private readonly List<Vec3i> GatewayFrameEastWest = new()
    {
        new Vec3i(0, 0, -1),
        new Vec3i(0, 0, 1),
        new Vec3i(0, -2, 2),
        new Vec3i(0, -2, -2),
        new Vec3i(0, -4, 1),
        new Vec3i(0, -4, -1)
    };

    /// <summary>
    /// Keys are the four corner cells of the opening. Values are fragments the stair block's code
    /// path must contain, so the lower-right cell (1, -1, 0) needs a dravolor stair whose
    /// path includes "-down-east-".
    /// </summary>
    static private readonly Dictionary<Vec3i, string> GatewayStairsNorthSouth = new()
    {
        [new Vec3i(1, -1, 0)] = "-down-east-",
        [new Vec3i(-1, -1, 0)] = "-down-west-",
        [new Vec3i(1, -3, 0)] = "-up-east-",
        [new Vec3i(-1, -3, 0)] = "-up-west-"
    };

    static private readonly Dictionary<Vec3i, string> GatewayStairsEastWest = new()
    {
        [new Vec3i(0, -1, 1)] = "-down-south-",
        [new Vec3i(0, -1, -1)] = "-down-north-",
        [new Vec3i(0, -3, 1)] = "-up-south-",
        [new Vec3i(0, -3, -1)] = "-up-north-"
    };

    /// <summary>
    /// Bottom-centre cell of the ring. It must be a magic frame whose code path contains
    /// "-chiseled", which sets it apart from the six plain frame cells.
    /// </summary>
    static private readonly Vec3i GatewayChiseledFrame = new(0, -4, 0);

    /// <summary>
    /// Shared highlight slot id. HighlightMissingGatewayBlocks and ClearGatewayHighlights both pass
    /// it, so clearing with an empty list replaces exactly the set that was drawn.
    /// </summary>
    private const int GATEWAY_HIGHLIGHT_SLOT = 9412;

    public BlockEntityStationGatewayCoreRM() : base()
    {
        MaxSlots = 1;
        BaseEssenceTravelCost = 1;
        BaseTravelDistancePerEssence = 5;
        IsTimerForHighlightResetRunning = false;
        TimerForHighlightReset = 0;
        // One slot. The factory gives index SlotKeystone (0) an ItemSlotGatewayKeystone and any
        // other index an output slot.
        inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
        {
            if (id == SlotKeystone)
            {
                return new ItemSlotGatewayKeystone(self);
            }
            else
            {
                return new ItemSlotOutput(self);
            }
        });
        // These handlers are attached here, before Initialize, so slot changes made while the tree
        // attributes load also reach OnSlotModified.
        inventory.SlotModified += new Action<int>(OnSlotModified);
        inventory.OnInventoryClosed += OnInventoryClosed;
        inventory.OnInventoryOpened += OnInvOpened;
    }
    /// <summary>
    /// Sets up the inventory, ticks, caching accessor and rift system, then runs one completion
    /// check at once so a loaded gateway restores its portal without waiting for the first tick.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        // capi stays null on the server. Client-only paths use capi directly or through ?., so
        // they must stay behind a side check.
        capi = api as ICoreClientAPI;

        CrossDimensionGatewayEssenceCost = 1000;

        Inventory.Pos = Pos;
        // The inventory id embeds the block position, for example "gatewayinventoryid-100/64/-20",
        // so every core gets its own inventory id.
        Inventory.LateInitialize(GatewayCoreInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
        // The 500 ms tick handles the pedestal link and provider state. The 1000 ms tick handles
        // the tier, completion and dictionary registration. Both run on client and server, but
        // their server-only parts check the side themselves.
        RegisterGameTickListener(OnGameTick500, 500);
        RegisterGameTickListener(OnInfusionTick, 1000);
        if (api.World.Side.IsClient())
        {
            // The highlight countdown only matters where highlights are drawn, so this tick is
            // registered on the client alone.
            RegisterGameTickListener(OnGameTickHighlights, 1000);
        }

        BlastRadiusDamageBlock = 5;
        BlastRadiusDamageEntity = 6;

        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(true);

        // Only fills in a default. A status already set by base code or loaded data is kept.
        if (PowerStatus == null)
        {
            PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
        }

        // The portal placement and removal methods write through BlockAccess. It must be set
        // before RunGatewayChecksForCompletion on the next line, which may place or remove portal
        // blocks at once.
        BlockAccess = api.World.GetCachingBlockAccessor(false, false);

        RunGatewayChecksForCompletion(api.World, Pos);
    }

    /// <summary>
    /// Builds the hover text. Players whose magic-unlocked attribute is missing or false see only
    /// the pedestal's keystone name. Everyone else also sees link counts, sneak-only leyline
    /// details, the structure status and which parts are linked.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // A missing attribute and a false value are treated alike. The early return at the end of
        // this block keeps the remaining text hidden from these players.
        if (forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") == false || forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
        {
            dsc.AppendLine("================================");

            if (ConnectedGatewayPedestalPos != null)
            {
                BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(ConnectedGatewayPedestalPos.AsBlockPos);
                if (gatewaypedestalBE != null)
                {
                    // Runestone
                    if (!gatewaypedestalBE.inventory[gatewaypedestalBE.SlotKeystone].Empty)
                    {
                        // The keystone name comes from the pedestal's keystone item attributes,
                        // and "[ Default name ]" is shown when the item carries no name.
                        string nameIn = gatewaypedestalBE.inventory[gatewaypedestalBE.SlotKeystone].Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm", "[ Default name ]");

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-gatewayinfo"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-corename", nameIn));
                        dsc.AppendLine("================================");
                    }
                }
            }

            return;
        }

        base.GetBlockInfo(forPlayer, dsc);

        // Counts the two possible links, pedestal and essence provider. Both links add the
        // extra "full" text after the count. Zero or one link shows the bare number.
        int counter = 0;
        if (ConnectedEssenceProviderPos != null) counter++;
        if (ConnectedGatewayPedestalPos != null) counter++;

        if (counter == 2)
        {
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + counter + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
        }
        else
        {
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + counter);
        }

        // The four blocks below cover every combination of provider and pedestal link. Each draws
        // a separator, but its details appear only while the player sneaks.
        if (ConnectedEssenceProviderPos != null && ConnectedGatewayPedestalPos != null)
        {
            dsc.AppendLine("================================");
            if (forPlayer.Entity.Controls.Sneak)
            {
                if (ConnectedGatewayPedestalPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedGatewayPedestalPos, dsc);
                }

                if (ConnectedEssenceProviderPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
                }
                dsc.AppendLine("================================");
            }
        }

        if (ConnectedEssenceProviderPos != null && ConnectedGatewayPedestalPos == null)
        {
            dsc.AppendLine("================================");
            if (forPlayer.Entity.Controls.Sneak)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-nogatewaypedestal"));
                if (ConnectedEssenceProviderPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
                }
                dsc.AppendLine("================================");
            }
        }

        if (ConnectedEssenceProviderPos == null && ConnectedGatewayPedestalPos != null)
        {
            dsc.AppendLine("================================");
            if (forPlayer.Entity.Controls.Sneak)
            {
                if (ConnectedGatewayPedestalPos != null)
                {
                    AddLeylineInfoToInfoBox(ConnectedGatewayPedestalPos, dsc);
                }
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-noessencegenerator"));
                dsc.AppendLine("================================");
            }
        }

        if (ConnectedEssenceProviderPos == null && ConnectedGatewayPedestalPos == null)
        {
            dsc.AppendLine("================================");
            if (forPlayer.Entity.Controls.Sneak)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-nogatewaypedestal"));
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-noessencegenerator"));
                dsc.AppendLine("================================");
            }
        }

        if (ConnectedGatewayPedestalPos != null)
        {
            BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(ConnectedGatewayPedestalPos.AsBlockPos);
            if (gatewaypedestalBE != null)
            {
                // Runestone
                if (!gatewaypedestalBE.inventory[gatewaypedestalBE.SlotKeystone].Empty)
                {
                    string nameIn = gatewaypedestalBE.inventory[gatewaypedestalBE.SlotKeystone].Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm", "[ Default name ]");

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-gatewayinfo"));
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-corename", nameIn));
                    dsc.AppendLine("================================");
                }
            }
        }

        // Reports the most advanced state reached: the full gateway, then a finished frame without
        // a working gateway, then an unfinished frame with a hint to right-click for highlights.
        if (CompletedGateway)
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-structurecomplete"));
        }
        else
        {
            if (MultiblockStructureComplete)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-framecomplete"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-frameincomplete"));

                if (Api.World.Side.IsClient() && MultiblockStructureComplete == false)
                {
                    IPlayer player = capi.World.Player;
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaycore-showmissingwrongblocks"));
                }
            }
        }

        if (ConnectedGatewayPedestalPos != null)
        {
            BlockEntityStationGatewayPedestalRM? beGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(ConnectedGatewayPedestalPos.AsBlockPos);
            if (beGatewayPedestal != null)
            {
                if (!beGatewayPedestal.inventory[beGatewayPedestal.SlotKeystone].Empty)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-haskeystone"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingkeystone"));
                }
            }
        }
        else
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingpedestal"));
        }

        if (ConnectedEssenceProviderPos != null)
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-hasessencegenerator"));
        }
        else
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingessencegenerator"));
        }
        dsc.AppendLine("================================");

        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaycore-checkthepedestalformoreinfo"));

        dsc.AppendLine("================================");
    }

    /// <summary>
    /// Restores saved state. The keys must match those written in ToTreeAttributes, including the
    /// oculus-named keys that hold this core's pedestal link and completion flags.
    /// </summary>
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        // On a chunk load this can run before Initialize, while Api is still null, so item
        // resolution against the world is only done once Api exists.
        if (Api != null)
        {
            inventory.AfterBlocksLoaded(Api.World);
        }

        RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm");
        CurrentLinkedEssenceProvider = tree.GetString("blockentity-thaumicworkbench-currentlinkedessenceprovider_rm");

        ConnectedGatewayPedestalPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm");
        MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm");
        CompletedGateway = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull");

        CurrentDestinationGatewayPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-gatewaycore-currentdestinationgateway-blockpos_rm");
        CurrentDestinationGatewayDimension = tree.GetInt("blockentity-gatewaycore-currentdestinationgateway-dimension_rm");
        CurrentDestinationGatewayName = tree.GetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", "[ Default name ]");

        EssenceTravelCost = tree.GetInt("blockentity-gatewaycore-essencetravelcost_rm");
        Id = tree.GetString("testid1");
        Name = tree.GetString("testid2");
        PosX = tree.GetInt("testid3");
        PosY = tree.GetInt("testid4");
        PosZ = tree.GetInt("testid5");
        NeedsRunePosition = tree.GetBool("testid6");
        RunePosition1 = tree.GetInt("testid7");
        RunePosition2 = tree.GetInt("testid8");
        RunePosition3 = tree.GetInt("testid9");
        RunePosition4 = tree.GetInt("testid10");
        Locked = tree.GetBool("testid11");

        // On the client a server update must redraw the block and refresh an open dialog.
        // MarkDirty(true) requests the redraw.
        if (Api != null && Api.Side == EnumAppSide.Client)
        {
            MarkDirty(true);
            if (clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            }
        }
    }

    /// <summary>
    /// Writes the inventory under "inventory" plus the gateway state. The pedestal and destination
    /// keys are written only when set, so a cleared link or destination is missing from the saved
    /// tree. The destination dimension is stored only together with its position.
    /// </summary>
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        ITreeAttribute itreeAttribute = new TreeAttribute();
        inventory.ToTreeAttributes(itreeAttribute);
        tree["inventory"] = itreeAttribute;

        tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);

        if (ConnectedGatewayPedestalPos != null)
        {
            TreeAttributeUtil.SetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm", ConnectedGatewayPedestalPos);
        }

        if (CurrentDestinationGatewayPos != null)
        {
            TreeAttributeUtil.SetVec3i(tree, "blockentity-gatewaycore-currentdestinationgateway-blockpos_rm", CurrentDestinationGatewayPos);
            tree.SetInt("blockentity-gatewaycore-currentdestinationgateway-dimension_rm", CurrentDestinationGatewayDimension);
        }
        if (CurrentDestinationGatewayName != null)
        {
            tree.SetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", CurrentDestinationGatewayName);
        }

        tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);
        tree.SetString("blockentity-oculusanchor-powerstatus_rm", PowerStatus);
        tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull", CompletedGateway);

        tree.SetInt("blockentity-gatewaycore-essencetravelcost_rm", EssenceTravelCost);

        tree.SetString("testid1", Id);
        tree.SetString("testid2", Name);
        tree.SetInt("testid3", PosX);
        tree.SetInt("testid4", PosY);
        tree.SetInt("testid5", PosZ);
        tree.SetBool("testid6", NeedsRunePosition);
        tree.SetInt("testid7", RunePosition1);
        tree.SetInt("testid8", RunePosition2);
        tree.SetInt("testid9", RunePosition3);
        tree.SetInt("testid10", RunePosition4);
        tree.SetBool("testid11", Locked);

        tree.SetString("blockentity-thaumicworkbench-currentlinkedessenceprovider_rm", CurrentLinkedEssenceProvider);
    }

    private void OnInvOpened(IPlayer player)
    {

    }

    /// <summary>
    /// Disposes the inventory dialog when the inventory closes and flags the chunk as modified so
    /// the slot contents get saved.
    /// </summary>
    private void OnInventoryClosed(IPlayer player)
    {
        invDialog?.Dispose();
        invDialog = null;

        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    /// <summary>
    /// Runs after any slot change. It re-reads the block at this position so Block matches the
    /// world, refreshes an open dialog and flags the chunk for saving. On the client it also sends
    /// a gateway list sync through RMHelpers.
    /// </summary>
    private void OnSlotModified(int slot)
    {
        base.Block = Api.World.BlockAccessor.GetBlock(Pos);

        if (slot == SlotKeystone && inventory[slot].Empty)
        {
        }

        if (slot == SlotKeystone && !inventory[slot].Empty)
        {

        }

        if (Api is ICoreClientAPI && clientDialog != null)
        {
            SetDialogValues(clientDialog.Attributes);
        }

        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();

        if (Api.World.Side.IsClient())
        {
            RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(Api.World);
        }
    }

    public int getInventoryStackLimit()
    {
        return 64;
    }

    /// <summary>
    /// Always returns false. A held resonator ends the handling at once. On the client, while the
    /// frame is incomplete, each click switches the missing-block highlights on or off.
    /// </summary>
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        // Returning here leaves the resonator's own use, such as linking stations, free to happen.
        if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM)
        {
            return false;
        }

        // MultiblockStructureComplete arrives on the client through the synced tree. Once it is
        // true, clicks show nothing.
        if (Api.World.Side.IsClient() && MultiblockStructureComplete == false)
        {
            if (CanSeeMissingBlocks)
            {
                ClearGatewayHighlights(byPlayer);
                CanSeeMissingBlocks = false;
            }
            else
            {
                Interact(byPlayer, true);
                CanSeeMissingBlocks = true;
            }
        }

        return false;
    }

    private void SetDialogValues(ITreeAttribute dialogTree)
    {
    }

    /// <summary>
    /// Teardown order matters. The registry entry and dialog go first, then
    /// DisconnectGatewayPedestal clears the pedestal's back-link, and then the portal blocks in the
    /// opening are removed through BlockAccess.
    /// </summary>
    public override void OnBlockRemoved()
    {
        DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);

        if (clientDialog != null)
        {
            clientDialog.TryClose();
            clientDialog?.Dispose();
            clientDialog = null;
        }

        DisconnectGatewayPedestal();
        RunGatewayPortalBlockPlacementRemove(Api.World, Pos);

        // On the server DisconnectGatewayPedestal has already set ConnectedGatewayPedestalPos to
        // null. These particles therefore appear only where that method returned early, such as on
        // the client.
        if (ConnectedGatewayPedestalPos != null)
        {
            RMHelpers.RunBlockParticleSpawning(Api.World, ConnectedGatewayPedestalPos.X, ConnectedGatewayPedestalPos.Y, ConnectedGatewayPedestalPos.Z, EParticleSpellEffects.toolresonatordisconnect.ToString(), 3f);
        }

        if (ConnectedEssenceProviderPos != null)
        {
            RMHelpers.RunBlockParticleSpawning(Api.World, ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, EParticleSpellEffects.toolresonatordisconnect.ToString(), 3f);
        }

        base.OnBlockRemoved();
        return;
    }

    /// <summary>
    /// Highlights are client state, so they are cleared only there. ClearGatewayHighlights ignores
    /// a null player, which is the default when breaking is not caused by one.
    /// </summary>
    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        if (Api.Side == EnumAppSide.Client)
        {
            ClearGatewayHighlights(byPlayer);
        }

        DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);

        DisconnectGatewayPedestal();
        base.OnBlockBroken();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
    }

    /// <summary>
    /// Packet 1001 from the server closes this inventory for the local player and disposes the
    /// dialog. Other packet ids are ignored.
    /// </summary>
    public override void OnReceivedServerPacket(int packetid, byte[] data)
    {
        if (packetid == 1001)
        {
            ((Api.World as IClientWorldAccessor).Player as IPlayer).InventoryManager.CloseInventory(Inventory);
            invDialog?.TryClose();
            invDialog?.Dispose();
            invDialog = null;
        }

        return;
    }

    /// <summary>
    /// Starts the highlight countdown, then lists missing or wrong blocks. If any are found, it
    /// shows an in-game error with their total and highlights them, then returns false. With
    /// nothing missing it returns true only when the active hotbar slot is empty.
    /// </summary>
    public bool Interact(IPlayer byPlayer, bool preferThis)
    {
        // Restarting the countdown at 0 gives a fresh set of highlights the full time of about
        // eleven seconds before OnGameTickHighlights clears them.
        IsTimerForHighlightResetRunning = true;
        TimerForHighlightReset = 0;

        Dictionary<string, List<BlockPos>> missingBlocks = GetMissingGatewayBlocks();
        if (missingBlocks.Count > 0)
        {
            // Sums positions across all categories. For example, two missing frames plus four
            // flagged runestones report 6.
            int totalMissingBlocks = 0;
            foreach (List<BlockPos> positions in missingBlocks.Values)
            {
                totalMissingBlocks += positions.Count;
            }

            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-gatewaycore-incomplete", totalMissingBlocks));
            HighlightMissingGatewayBlocks(byPlayer, missingBlocks);
            return false;
        }

        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if (slot.Empty) return true;

        return false;
    }

    /// <summary>
    /// Groups the wrong positions by category key: magicframe, magicframe-chiseled, stairs and
    /// runestone. An empty dictionary means the ring is whole. It uses the same offset tables as
    /// the completion check, so highlights mark the cells that check relies on.
    /// </summary>
    private Dictionary<string, List<BlockPos>> GetMissingGatewayBlocks()
    {
        Dictionary<string, List<BlockPos>> missingBlocks = new();
        // Any last code part other than north or south, east and west included, uses the east/west
        // tables.
        bool northSouth = Block.LastCodePart() == "north" || Block.LastCodePart() == "south";
        List<Vec3i> runestones = northSouth ? GatewayRunestonesNorthSouth : GatewayRunestonesEastWest;
        List<Vec3i> frame = northSouth ? GatewayFrameNorthSouth : GatewayFrameEastWest;
        Dictionary<Vec3i, string> stairs = northSouth ? GatewayStairsNorthSouth : GatewayStairsEastWest;

        foreach (Vec3i offset in frame)
        {
            BlockPos bp = Pos.AddCopy(offset.X, offset.Y, offset.Z);
            if (Api.World.BlockAccessor.GetBlock(bp) is not BlockMultiblockMagicFrameRM)
            {
                AddMissingGatewayBlock(missingBlocks, "magicframe", bp);
            }
        }

        BlockPos chiseledPos = Pos.AddCopy(GatewayChiseledFrame.X, GatewayChiseledFrame.Y, GatewayChiseledFrame.Z);
        Block chiseledBlock = Api.World.BlockAccessor.GetBlock(chiseledPos);
        // The type test comes first, and it also rejects a plain frame here, because only a code
        // path containing "-chiseled" counts.
        if (chiseledBlock is not BlockMultiblockMagicFrameRM || chiseledBlock.Code == null ||
            !chiseledBlock.Code.Path.Contains("-chiseled"))
        {
            AddMissingGatewayBlock(missingBlocks, "magicframe-chiseled", chiseledPos);
        }

        foreach (var stair in stairs)
        {
            BlockPos stairPos = Pos.AddCopy(stair.Key.X, stair.Key.Y, stair.Key.Z);
            Block stairBlock = Api.World.BlockAccessor.GetBlock(stairPos);
            // A stair must match the dravolor domain, contain "stairs-" and carry the
            // orientation fragment for its corner. Stairs from another domain or turned the wrong
            // way are flagged like an empty cell.
            if (stairBlock?.Code == null || !stairBlock.Code.Domain.Equals("dravolor") ||
                !stairBlock.Code.Path.Contains("stairs-") || !stairBlock.Code.Path.Contains(stair.Value))
            {
                AddMissingGatewayBlock(missingBlocks, "stairs", stairPos);
            }
        }

        // The first runestone with a known tier becomes the reference, and any later tier that
        // differs sets mixedRunestoneTiers.
        bool allRunestonesPresent = true;
        string runestoneTier = null;
        bool mixedRunestoneTiers = false;
        List<BlockPos> runestonePositions = new();

        foreach (Vec3i offset in runestones)
        {
            BlockPos runestonePos = Pos.AddCopy(offset.X, offset.Y, offset.Z);
            runestonePositions.Add(runestonePos);
            Block runestone = Api.World.BlockAccessor.GetBlock(runestonePos);
            if (runestone is not BlockRunestoneRM)
            {
                allRunestonesPresent = false;
                AddMissingGatewayBlock(missingBlocks, "runestone", runestonePos);
                continue;
            }

            string tier = GetGatewayRunestoneTier(runestone);
            if (tier == null)
            {
                allRunestonesPresent = false;
                AddMissingGatewayBlock(missingBlocks, "runestone", runestonePos);
            }
            else if (runestoneTier == null)
            {
                runestoneTier = tier;
            }
            else if (!runestoneTier.Equals(tier))
            {
                mixedRunestoneTiers = true;
            }
        }

        // Mixed tiers flag all four runestones, because no one stone is at fault. For example,
        // three basic and one advanced highlight all four. If any runestone is absent or has no
        // tier, only those cells are flagged and the mismatch is not reported yet.
        if (allRunestonesPresent && mixedRunestoneTiers)
        {
            foreach (BlockPos runestonePos in runestonePositions)
            {
                AddMissingGatewayBlock(missingBlocks, "runestone", runestonePos);
            }
        }

        return missingBlocks;
    }

    /// <summary>
    /// Reads the tier from the code path, checking mastercraft first, then advanced, then basic, so
    /// a path holding more than one tier word gets the earliest in that order. It returns null for
    /// a null block or code, or when no tier word is present.
    /// </summary>
    private string GetGatewayRunestoneTier(Block blockIn)
    {
        if (blockIn?.Code == null)
        {
            return null;
        }

        if (blockIn.Code.Path.Contains("mastercraft"))
        {
            return "mastercraft";
        }
        if (blockIn.Code.Path.Contains("advanced"))
        {
            return "advanced";
        }
        if (blockIn.Code.Path.Contains("basic"))
        {
            return "basic";
        }

        return null;
    }

    /// <summary>
    /// Creates the category list on first use and skips a position already in it, so a cell flagged
    /// twice under one category appears once.
    /// </summary>
    private void AddMissingGatewayBlock(Dictionary<string, List<BlockPos>> missingBlocksIn,
        string blockTypeIn,
        BlockPos blockPosIn)
    {
        if (!missingBlocksIn.ContainsKey(blockTypeIn))
        {
            missingBlocksIn[blockTypeIn] = new List<BlockPos>();
        }

        if (!missingBlocksIn[blockTypeIn].Contains(blockPosIn))
        {
            missingBlocksIn[blockTypeIn].Add(blockPosIn);
        }
    }

    /// <summary>
    /// Drawing an empty list in the shared slot in absolute mode replaces the current highlight set
    /// with nothing.
    /// </summary>
    private void ClearGatewayHighlights(IPlayer byPlayer)
    {
        if (byPlayer == null) return;
        Api.World.HighlightBlocks(byPlayer, GATEWAY_HIGHLIGHT_SLOT, new List<BlockPos>(), EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary);
    }

    /// <summary>
    /// Builds parallel lists with one entry per position. Each entry's colour comes from
    /// RMUtilities.GetHighlightColor for its category, so all cells of one category share a colour.
    /// </summary>
    private void HighlightMissingGatewayBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
    {
        List<BlockPos> highlightPositions = new();
        List<int> highlightColors = new();

        foreach (var blockTypeAndPositions in missingBlocksIn)
        {
            int colorOut = RMUtilities.GetHighlightColor(blockTypeAndPositions.Key);

            foreach (BlockPos blockPosIn in blockTypeAndPositions.Value)
            {
                highlightPositions.Add(blockPosIn);
                highlightColors.Add(colorOut);
            }
        }

        Api.World.HighlightBlocks(byPlayer, GATEWAY_HIGHLIGHT_SLOT, highlightPositions, highlightColors, EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary, 1.0f);
    }

    /// <summary>
    /// Returning false lets the game add the block's default mesh. No extra mesh is added here.
    /// </summary>
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        return false;
    }

    /// <summary>
    /// Once Interact starts the countdown, the counter rises one per second. On the 11th tick it
    /// passes 10, clears the highlights and resets, so highlights last about eleven seconds.
    /// </summary>
    private void OnGameTickHighlights(float dt)
    {
        if (IsTimerForHighlightResetRunning)
        {
            TimerForHighlightReset++;
        }

        if (TimerForHighlightReset > 10)
        {
            if (Api.World.Side.IsClient())
            {
                ClearGatewayHighlights(capi.World.Player);
                CanSeeMissingBlocks = false;
            }

            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
        }
    }

    private void OnInfusionTick(float dt)
    {
        // Stamps the current world time in milliseconds every second, whether or not anything
        // collided.
        lastEntityCollideMs = Api.World.ElapsedMilliseconds;

        if (ConnectedEssenceProviderPos == null)
        {
            ConnectedNexusType = "none";
        }

        // The tier update must run before the completion check, which relies on the same
        // runestones. Both read the world directly, so a broken ring is noticed within a second.
        RunRunestoneCapUpdate(Api.World, Pos);
        RunGatewayChecksForCompletion(Api.World, Pos);

        // Server only. A destination core that has left FullGatewayDictionary is forgotten and its
        // name reset. The lookup key includes the stored dimension, so a match in another
        // dimension does not count.
        if (Block is BlockStationGatewayCoreRM && Api.World.Side.IsServer())
        {
            if (CurrentDestinationGatewayPos != null)
            {
                if (!DravoLor.FullGatewayDictionary.ContainsKey(new BlockPos(CurrentDestinationGatewayPos.X, CurrentDestinationGatewayPos.Y, CurrentDestinationGatewayPos.Z, CurrentDestinationGatewayDimension)))
                {
                    CurrentDestinationGatewayName = "[ Default name ]";
                    CurrentDestinationGatewayPos = null;
                    CurrentDestinationGatewayDimension = 0;
                }
            }
        }

        // Keeps the registry entry in step with the link. A completed gateway whose pedestal holds
        // something is added if absent. A completed gateway with no pedestal link loses its entry.
        if (CompletedGateway)
        {
            if (ConnectedGatewayPedestalPos != null)
            {
                BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(ConnectedGatewayPedestalPos.AsBlockPos);
                if (gatewaypedestalBE != null)
                {
                    if (gatewaypedestalBE.inventory != null)
                    {
                        if (!gatewaypedestalBE.inventory.Empty)
                        {
                            if (!DravoLor.FullGatewayDictionary.ContainsKey(Pos))
                            {
                                DravoLor.SyncFullGatewayInfoToDictionary(Pos, gatewaypedestalBE.inventory, Api);
                            }
                        }
                    }
                }
            }
            else
            {
                if (DravoLor.FullGatewayDictionary.ContainsKey(Pos))
                {
                    DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
                }
            }
        }
    }

    /// <summary>
    /// Every half second the server checks the pedestal link. Then, on both sides, the linked
    /// provider is mapped to an essence type and the available essence is refreshed.
    /// </summary>
    private void OnGameTick500(float dt)
    {
        if (Api.World.Side.IsServer() && ConnectedGatewayPedestalPos != null)
        {
            BlockPos? bp = ConnectedGatewayPedestalPos.AsBlockPos;

            // The check runs only when the pedestal's chunk is loaded, so an unloaded pedestal
            // keeps its link. A loaded pedestal that is missing, or that points at another core,
            // drops the link and removes this gateway's registry entry.
            IWorldChunk worldChunk = Api.World.BlockAccessor.GetChunkAtBlockPos(bp);
            if (worldChunk != null)
            {
                BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(bp);
                bool isConnected = gatewaypedestalBE != null && gatewaypedestalBE.ConnectedGatewayCorePos != null && gatewaypedestalBE.ConnectedGatewayCorePos.Equals(Pos.AsVec3i);
                if (!isConnected)
                {
                    ConnectedGatewayPedestalPos = null;
                    DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
                    MarkDirty(true);
                }
            }
        }

        if (ConnectedEssenceProviderPos != null)
        {
            // The provider block type sets the type: obelisk gives neutral, celestial prism gives
            // light and devouring void gives dark. Each write happens only when the value changes.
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
            // An essence nexus takes its type from the item in its lacrima input slot. An empty
            // slot, or a missing nexus block entity, sets none and zeroes the amount.
            if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension)) is BlockStationEssenceNexusRM)
            {
                BlockEntityStationEssenceNexusRM? essencenexusBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationEssenceNexusRM?>(ConnectedEssenceProviderPos.AsBlockPos);
                if (essencenexusBE != null)
                {
                    ItemSlot lacrima = essencenexusBE.inventory[essencenexusBE.SlotEssenceLacrimaInput];

                    if (!lacrima.Empty)
                    {
                        ItemStack? stack = lacrima.Itemstack;
                        CollectibleObject? collectible = stack.Collectible;
                        AssetLocation? code = collectible.Code;
                        string path = code.Path;

                        // The three checks run in turn, so if an item path contained more than one
                        // type name the last match (dark over light over neutral) would win.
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
                    }
                    else
                    {
                        if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                        {
                            CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                        }

                        if (EssenceProviderAvailableEssenceAmount > 0)
                        {
                            EssenceProviderAvailableEssenceAmount = 0;
                        }
                    }
                }
                else
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                    }

                    if (EssenceProviderAvailableEssenceAmount > 0)
                    {
                        EssenceProviderAvailableEssenceAmount = 0;
                    }
                }
            }

            // Whatever the branches above set, the available amount is then re-read from the
            // provider. A zero set above lasts only until this call.
            EssenceProviderAvailableEssenceAmount = GetConnectedProviderAvailableEssence();
        }
        else
        {
            // Runs only when the provider link has just been lost while a type was still recorded.
            // The type is reset to none, and the slot contents are dropped one block above the
            // core. Later ticks find none already set and drop nothing.
            if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
            {
                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();

                if (EssenceProviderAvailableEssenceAmount > 0)
                {
                    EssenceProviderAvailableEssenceAmount = 0;
                }

                inventory.DropAll(new Vec3d(Pos.X, Pos.Y + 1, Pos.Z));
            }
        }
    }

    /// <summary>
    /// Sets RunestoneTierCaps from the four runestone cells. All four must be runestones, and all
    /// four paths must share the same tier word. Four advanced stones give 2, while two basic and
    /// two advanced give 0.
    /// </summary>
    protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
    {
        // These starting offsets stay in effect only when the last code part is none of the four
        // directions.
        BlockPos runestoneUF = pos.AddCopy(-2, 0, -1);
        BlockPos runestoneLF = pos.AddCopy(-2, 0, 1);
        BlockPos runestoneUR = pos.AddCopy(2, 0, -1);
        BlockPos runestoneLR = pos.AddCopy(2, 0, 1);

        if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
        {
            runestoneUF = pos.AddCopy(-2, -1, 0);
            runestoneLF = pos.AddCopy(-2, -3, 0);
            runestoneUR = pos.AddCopy(2, -1, 0);
            runestoneLR = pos.AddCopy(2, -3, 0);
        }
        if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
        {
            runestoneUF = pos.AddCopy(0, -1, -2);
            runestoneLF = pos.AddCopy(0, -3, -2);
            runestoneUR = pos.AddCopy(0, -1, 2);
            runestoneLR = pos.AddCopy(0, -3, 2);
        }

        // The type test guards the Code.Path reads below. The tier tests then run mastercraft
        // first, then advanced, then basic, and the first tier that all four stones share wins.
        if ((world.BlockAccessor.GetBlock(new BlockPos(runestoneUF.X, runestoneUF.Y, runestoneUF.Z, Pos.dimension)) is BlockRunestoneRM) &&
            (world.BlockAccessor.GetBlock(new BlockPos(runestoneLF.X, runestoneLF.Y, runestoneLF.Z, Pos.dimension)) is BlockRunestoneRM) &&
            (world.BlockAccessor.GetBlock(new BlockPos(runestoneUR.X, runestoneUR.Y, runestoneUR.Z, Pos.dimension)) is BlockRunestoneRM) &&
            (world.BlockAccessor.GetBlock(new BlockPos(runestoneLR.X, runestoneLR.Y, runestoneLR.Z, Pos.dimension)) is BlockRunestoneRM)
            )
        {
            if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUF.X, runestoneUF.Y, runestoneUF.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLF.X, runestoneLF.Y, runestoneLF.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneUR.X, runestoneUR.Y, runestoneUR.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLR.X, runestoneLR.Y, runestoneLR.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
            {
                RunestoneTierCaps = 3;
            }
            else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUF.X, runestoneUF.Y, runestoneUF.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLF.X, runestoneLF.Y, runestoneLF.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneUR.X, runestoneUR.Y, runestoneUR.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLR.X, runestoneLR.Y, runestoneLR.Z, Pos.dimension)).Code.Path.Contains("advanced"))
            {
                RunestoneTierCaps = 2;
            }
            else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUF.X, runestoneUF.Y, runestoneUF.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLF.X, runestoneLF.Y, runestoneLF.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneUR.X, runestoneUR.Y, runestoneUR.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                world.BlockAccessor.GetBlock(new BlockPos(runestoneLR.X, runestoneLR.Y, runestoneLR.Z, Pos.dimension)).Code.Path.Contains("basic"))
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
    /// Server only. It works out four flags, one each for runestones, plain frame, chiseled frame
    /// and stairs, and updates MultiblockStructureComplete and CompletedGateway from them. Portal
    /// blocks and the registry entry follow those changes. It runs from Initialize and then every
    /// second from OnInfusionTick.
    /// </summary>
    protected void RunGatewayChecksForCompletion(IWorldAccessor world, BlockPos pos)
    {
        if (world.Api.Side == EnumAppSide.Server)
        {
            if (pos != null)
            {
                bool isRunestoneComplete = false;
                bool isStabilizerComplete = false;
                bool isChiseledframeComplete = false;
                bool isStairsComplete = false;
                // These starting positions are replaced in both orientation branches. A block
                // whose last code part is no direction keeps them, but isStairsComplete is set
                // only inside those branches, so such a block never completes.
                BlockPos runestoneUFPos = pos.AddCopy(-2, 0, -1);
                BlockPos runestoneLFPos = pos.AddCopy(-2, 0, 1);
                BlockPos runestoneURPos = pos.AddCopy(2, 0, -1);
                BlockPos runestoneLRPos = pos.AddCopy(2, 0, 1);
                BlockPos gatewayDiamondNorthPos = pos.AddCopy(-1, -4, 0);
                BlockPos gatewayDiamondCenterPos = pos.AddCopy(0, -4, 0);
                BlockPos gatewayDiamondSouthPos = pos.AddCopy(1, -4, 0);
                BlockPos gatewayFrameEastPos = pos.AddCopy(2, -3, 0);
                BlockPos gatewayFrameRightTopPos = pos.AddCopy(2, -2, 0);
                BlockPos gatewayFrameRightBottomPos = pos.AddCopy(2, -1, 0);
                BlockPos gatewayRightStairs = pos.AddCopy(1, -1, 0);
                BlockPos gatewayLeftStairs = pos.AddCopy(-1, -1, 0);
                BlockPos gatewayRightStairsUpper = pos.AddCopy(1, -3, 0);
                BlockPos gatewayLeftStairsUpper = pos.AddCopy(-1, -3, 0);
                BlockPos gatewayChiseledFramePos = pos.AddCopy(0, -4, 0);

                // Whatever the variable names, this branch fills the six frame variables with
                // exactly the GatewayFrameNorthSouth offsets. The runestone and stair variables
                // match their north/south tables. Changing the layout means updating those tables
                // as well, or highlights and completion will disagree.
                if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
                {
                    runestoneUFPos = pos.AddCopy(-2, -1, 0);
                    runestoneLFPos = pos.AddCopy(-2, -3, 0);
                    runestoneURPos = pos.AddCopy(2, -1, 0);
                    runestoneLRPos = pos.AddCopy(2, -3, 0);
                    gatewayChiseledFramePos = pos.AddCopy(0, -4, 0);
                    gatewayDiamondNorthPos = pos.AddCopy(-1, 0, 0);
                    gatewayDiamondCenterPos = pos.AddCopy(1, 0, 0);
                    gatewayDiamondSouthPos = pos.AddCopy(2, -2, 0);
                    gatewayFrameEastPos = pos.AddCopy(-2, -2, 0);
                    gatewayFrameRightTopPos = pos.AddCopy(1, -4, 0);
                    gatewayFrameRightBottomPos = pos.AddCopy(-1, -4, 0);
                    gatewayRightStairs = pos.AddCopy(1, -1, 0);
                    gatewayLeftStairs = pos.AddCopy(-1, -1, 0);
                    gatewayRightStairsUpper = pos.AddCopy(1, -3, 0);
                    gatewayLeftStairsUpper = pos.AddCopy(-1, -3, 0);
                    
                    // Each stair must contain "stairs-" and its corner's orientation fragment and
                    // match the dravolor domain, the same rule GetMissingGatewayBlocks
                    // applies.
                    if (world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Path.Contains("-down-east-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Path.Contains("-down-west-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Path.Contains("-up-east-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Path.Contains("-up-west-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Domain.Equals("dravolor"))
                    {
                        isStairsComplete = true;
                    }
                }
                if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
                {
                    runestoneUFPos = pos.AddCopy(0, -1, -2);
                    runestoneLFPos = pos.AddCopy(0, -3, -2);
                    runestoneURPos = pos.AddCopy(0, -1, 2);
                    runestoneLRPos = pos.AddCopy(0, -3, 2);
                    gatewayChiseledFramePos = pos.AddCopy(0, -4, 0);
                    gatewayDiamondNorthPos = pos.AddCopy(0, 0, -1);
                    gatewayDiamondCenterPos = pos.AddCopy(0, 0, 1);
                    gatewayDiamondSouthPos = pos.AddCopy(0, -2, 2);
                    gatewayFrameEastPos = pos.AddCopy(0, -2, -2);
                    gatewayFrameRightTopPos = pos.AddCopy(0, -4, 1);
                    gatewayFrameRightBottomPos = pos.AddCopy(0, -4, -1);
                    gatewayRightStairs = pos.AddCopy(0, -1, 1);
                    gatewayLeftStairs = pos.AddCopy(0, -1, -1);
                    gatewayRightStairsUpper = pos.AddCopy(0, -3, 1);
                    gatewayLeftStairsUpper = pos.AddCopy(0, -3, -1);

                    if (world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Path.Contains("-down-south-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairs.X, gatewayRightStairs.Y, gatewayRightStairs.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Path.Contains("-down-north-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairs.X, gatewayLeftStairs.Y, gatewayLeftStairs.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Path.Contains("-up-south-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayRightStairsUpper.X, gatewayRightStairsUpper.Y, gatewayRightStairsUpper.Z, Pos.dimension)).Code.Domain.Equals("dravolor") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Path.Contains("stairs-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Path.Contains("-up-north-") &&
                        world.BlockAccessor.GetBlock(new BlockPos(gatewayLeftStairsUpper.X, gatewayLeftStairsUpper.Y, gatewayLeftStairsUpper.Z, Pos.dimension)).Code.Domain.Equals("dravolor"))
                    {
                        isStairsComplete = true;
                    }
                }
                // Completes only when all four runestones share one tier. The tier number itself
                // is left to RunRunestoneCapUpdate.
                if ((world.BlockAccessor.GetBlock(new BlockPos(runestoneUFPos.X, runestoneUFPos.Y, runestoneUFPos.Z, Pos.dimension)) is BlockRunestoneRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(runestoneLFPos.X, runestoneLFPos.Y, runestoneLFPos.Z, Pos.dimension)) is BlockRunestoneRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(runestoneURPos.X, runestoneURPos.Y, runestoneURPos.Z, Pos.dimension)) is BlockRunestoneRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(runestoneLRPos.X, runestoneLRPos.Y, runestoneLRPos.Z, Pos.dimension)) is BlockRunestoneRM)
                    )
                {
                    if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUFPos.X, runestoneUFPos.Y, runestoneUFPos.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLFPos.X, runestoneLFPos.Y, runestoneLFPos.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneURPos.X, runestoneURPos.Y, runestoneURPos.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLRPos.X, runestoneLRPos.Y, runestoneLRPos.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
                    {
                        isRunestoneComplete = true;
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUFPos.X, runestoneUFPos.Y, runestoneUFPos.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLFPos.X, runestoneLFPos.Y, runestoneLFPos.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneURPos.X, runestoneURPos.Y, runestoneURPos.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLRPos.X, runestoneLRPos.Y, runestoneLRPos.Z, Pos.dimension)).Code.Path.Contains("advanced"))
                    {
                        isRunestoneComplete = true;
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneUFPos.X, runestoneUFPos.Y, runestoneUFPos.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLFPos.X, runestoneLFPos.Y, runestoneLFPos.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneURPos.X, runestoneURPos.Y, runestoneURPos.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestoneLRPos.X, runestoneLRPos.Y, runestoneLRPos.Z, Pos.dimension)).Code.Path.Contains("basic"))
                    {
                        isRunestoneComplete = true;
                    }
                    else
                    {
                        isRunestoneComplete = false;
                    }
                }
                else
                {
                    isRunestoneComplete = false;
                }

                // All six plain frame cells must hold a BlockMultiblockMagicFrameRM of any
                // variant.
                if ((world.BlockAccessor.GetBlock(new BlockPos(gatewayDiamondNorthPos.X, gatewayDiamondNorthPos.Y, gatewayDiamondNorthPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(gatewayDiamondCenterPos.X, gatewayDiamondCenterPos.Y, gatewayDiamondCenterPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM) &&
                    (world.BlockAccessor.GetBlock(new BlockPos(gatewayFrameRightTopPos.X, gatewayFrameRightTopPos.Y, gatewayFrameRightTopPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(gatewayFrameRightBottomPos.X, gatewayFrameRightBottomPos.Y, gatewayFrameRightBottomPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(gatewayDiamondSouthPos.X, gatewayDiamondSouthPos.Y, gatewayDiamondSouthPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM) && 
                    (world.BlockAccessor.GetBlock(new BlockPos(gatewayFrameEastPos.X, gatewayFrameEastPos.Y, gatewayFrameEastPos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM)
                    )
                {
                    isStabilizerComplete = true;
                }

                if ((world.BlockAccessor.GetBlock(new BlockPos(gatewayChiseledFramePos.X, gatewayChiseledFramePos.Y, gatewayChiseledFramePos.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM))
                {
                    if (world.BlockAccessor.GetBlock(new BlockPos(gatewayChiseledFramePos.X, gatewayChiseledFramePos.Y, gatewayChiseledFramePos.Z, Pos.dimension)).Code.Path.Contains("-chiseled"))
                    {
                        isChiseledframeComplete = true;
                    }
                }

                // The flag changes only on a transition, so MarkDirty fires once per change and
                // not every second. Losing completion also removes the registry entry at once.
                if (!MultiblockStructureComplete)
                {
                    if (isRunestoneComplete && isStabilizerComplete && isChiseledframeComplete && isStairsComplete)
                    {
                        MultiblockStructureComplete = true;
                        MarkDirty(true);
                    }
                }
                else
                {
                    if (!(isRunestoneComplete && isStabilizerComplete != false && isChiseledframeComplete != false && isStairsComplete))
                    {
                        MultiblockStructureComplete = false;
                        DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
                        MarkDirty(true);
                    }
                }

                // Promotion needs a loaded pedestal block entity, not just a stored position.
                // Promotion sets PowerStatus to off, places the portal and registers the gateway
                // with the pedestal inventory.
                if (!CompletedGateway)
                {
                    if (MultiblockStructureComplete && ConnectedGatewayPedestalPos != null)
                    {
                        BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM?>(ConnectedGatewayPedestalPos.AsBlockPos);
                        if (gatewaypedestalBE != null)
                        {
                            PowerStatus = EOculusCorePowerStatus.off.ToString();

                            CompletedGateway = true;

                            RunGatewayPortalBlockPlacement(world, pos, PowerStatus);
                            DravoLor.SyncFullGatewayInfoToDictionary(Pos, gatewaypedestalBE.inventory, Api);
                            MarkDirty(true);
                        }
                    }
                } 
                else
                {
                    // Demotion happens when the frame breaks or the pedestal link is cleared.
                    // PowerStatus goes back to incomplete, the portal is removed and the registry
                    // entry dropped.
                    if (!MultiblockStructureComplete || ConnectedGatewayPedestalPos == null)
                    {
                        PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
                        CompletedGateway = false;

                        RunGatewayPortalBlockPlacementRemove(world, pos);
                        DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
                        MarkDirty(true);
                    }
                }

                // Runs on every call, not only on changes. A portal block broken by hand is placed
                // again on the next tick, and stray portal blocks in an incomplete ring are
                // removed.
                if (CompletedGateway)
                {
                    RunGatewayPortalBlockPlacement(world, pos, PowerStatus);
                }
                else
                {
                    RunGatewayPortalBlockPlacementRemove(world, pos);
                }
            }
        }
    }

    /// <summary>
    /// Fills the five-cell cross in the opening with one primary block at the centre (0, -2) and
    /// secondary blocks above, below and to either side. When all five cells already hold portal
    /// blocks, it writes nothing.
    /// </summary>
    public void RunGatewayPortalBlockPlacement(IWorldAccessor world, BlockPos pos, string powerstatusIn)
    {
        bool isGatewayPossible = false;
        BlockPos posPrimary = pos.AddCopy(0, -2, 0);
        BlockPos posSecoindaryUpper = pos.AddCopy(0, -1, 0);
        BlockPos posSecondaryEast = pos.AddCopy(-1, -2, 0);
        BlockPos posSecondaryWest = pos.AddCopy(1, -2, 0);
        BlockPos posSecondaryLower = pos.AddCopy(0, -3, 0);
        // The variant suffix is the core's last code part, its facing, so a north-facing core
        // places "gatewayportal-primary-north".
        string tierstringIn = Block.LastCodePart();

        if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
        {
            posPrimary = pos.AddCopy(0, -2, 0);
            posSecoindaryUpper = pos.AddCopy(0, -1, 0);
            posSecondaryEast = pos.AddCopy(-1, -2, 0);
            posSecondaryWest = pos.AddCopy(1, -2, 0);
            posSecondaryLower = pos.AddCopy(0, -3, 0);
        }

        if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
        {
            posPrimary = pos.AddCopy(0, -2, 0);
            posSecoindaryUpper = pos.AddCopy(0, -1, 0);
            posSecondaryEast = pos.AddCopy(0, -2, -1);
            posSecondaryWest = pos.AddCopy(0, -2, 1);
            posSecondaryLower = pos.AddCopy(0, -3, 0);
        }

        // Any cell whose path lacks "gatewayportal-" causes all five cells to be written again,
        // replacing whatever block sits in each one.
        if (world.BlockAccessor.GetBlock(new BlockPos(posSecoindaryUpper.X, posSecoindaryUpper.Y, posSecoindaryUpper.Z, Pos.dimension)).Code.Path.Contains("gatewayportal-") &&
            world.BlockAccessor.GetBlock(new BlockPos(posSecondaryEast.X, posSecondaryEast.Y, posSecondaryEast.Z, Pos.dimension)).Code.Path.Contains("gatewayportal-") &&
            world.BlockAccessor.GetBlock(new BlockPos(posSecondaryWest.X, posSecondaryWest.Y, posSecondaryWest.Z, Pos.dimension)).Code.Path.Contains("gatewayportal-") &&
            world.BlockAccessor.GetBlock(new BlockPos(posSecondaryLower.X, posSecondaryLower.Y, posSecondaryLower.Z, Pos.dimension)).Code.Path.Contains("gatewayportal-") &&
            world.BlockAccessor.GetBlock(new BlockPos(posPrimary.X, posPrimary.Y, posPrimary.Z, Pos.dimension)).Code.Path.Contains("gatewayportal-")
            )
        {
            isGatewayPossible = true;
        }

        if (isGatewayPossible == false)
        {
            var blockname = Api.World.GetBlock(new AssetLocation("dravolor:gatewayportal-primary-" + tierstringIn));
            BlockAccess.SetBlock(blockname.Id, new BlockPos(posPrimary.X, posPrimary.Y, posPrimary.Z, Pos.dimension));
            BlockAccess.MarkBlockDirty(new BlockPos(posPrimary.X, posPrimary.Y, posPrimary.Z, Pos.dimension));

            blockname = Api.World.GetBlock(new AssetLocation("dravolor:gatewayportal-secondary-" + tierstringIn));
            BlockAccess.SetBlock(blockname.Id, new BlockPos(posSecoindaryUpper.X, posSecoindaryUpper.Y, posSecoindaryUpper.Z, Pos.dimension));
            BlockAccess.MarkBlockDirty(new BlockPos(posSecoindaryUpper.X, posSecoindaryUpper.Y, posSecoindaryUpper.Z, Pos.dimension));
            BlockAccess.SetBlock(blockname.Id, new BlockPos(posSecondaryEast.X, posSecondaryEast.Y, posSecondaryEast.Z, Pos.dimension));
            BlockAccess.MarkBlockDirty(new BlockPos(posSecondaryEast.X, posSecondaryEast.Y, posSecondaryEast.Z, Pos.dimension));
            BlockAccess.SetBlock(blockname.Id, new BlockPos(posSecondaryWest.X, posSecondaryWest.Y, posSecondaryWest.Z, Pos.dimension));
            BlockAccess.MarkBlockDirty(new BlockPos(posSecondaryWest.X, posSecondaryWest.Y, posSecondaryWest.Z, Pos.dimension));
            BlockAccess.SetBlock(blockname.Id, new BlockPos(posSecondaryLower.X, posSecondaryLower.Y, posSecondaryLower.Z, Pos.dimension));
            BlockAccess.MarkBlockDirty(new BlockPos(posSecondaryLower.X, posSecondaryLower.Y, posSecondaryLower.Z, Pos.dimension));

            MarkDirty(true);
        }
        
    }

    /// <summary>
    /// Clears every block whose code path contains "gatewayportal-" inside the 3 by 3 opening
    /// spanned by the two corners, along with its block entity. The stairs in the opening's corners
    /// have no such path, so they stay.
    /// </summary>
    public void RunGatewayPortalBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
    {
        string tierstringIn = Block.LastCodePart();
        BlockPos minPortalRemoval = pos.AddCopy(-1, -1, 0);
        BlockPos maxPortalRemoval = pos.AddCopy(1, -3, 0);

        if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
        {
            minPortalRemoval = pos.AddCopy(-1, -1, 0);
            maxPortalRemoval = pos.AddCopy(1, -3, 0);
        }

        if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
        {
            minPortalRemoval = pos.AddCopy(0, -1, -1);
            maxPortalRemoval = pos.AddCopy(0, -3, 1);
        }

        // Begin refreshes the caching accessor so the walk below reads current blocks.
        BlockAccess.Begin();
        BlockAccess.WalkBlocks(minPortalRemoval, maxPortalRemoval, delegate (Block block, int x, int y, int z)
        {
            if (block.Code.Path.Contains("gatewayportal-"))
            {
                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, Pos.dimension));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, Pos.dimension));
            }
        }, false);

        MarkDirty(true);
    }

    /// <summary>
    /// Registers a rift centred in the given block with RiftSys and broadcasts the rift list. It
    /// lives until now plus a random fraction of an hour plus dieIn hours, so a dieIn of 2 ends it
    /// between 2 and 3 in-game hours from now.
    /// </summary>
    public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
    {
        Vec3d position = posIn.ToVec3d().Add(0.5, 0.5, 0.5);
        float size = sizeIn;
        double spawnedTotalHours = Api.World.Calendar.TotalHours;
        double dieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn;

        Rift rift = new()
        {
            RiftId = RiftSys.NextRiftId,
            Position = position,
            Size = size,
            SpawnedTotalHours = spawnedTotalHours,
            DieAtTotalHours = dieAtTotalHours
        };

        RiftSys.riftsById[rift.RiftId] = rift;
        RiftSys.BroadCastRifts(null);
    }

    /// <summary>
    /// Server only. Any land claim within the block blast radius cancels both explosions. Otherwise
    /// two config flags each enable the block blast and the entity blast.
    /// </summary>
    public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (!nearToClaimedLand(worldIn, posIn))
            {
                if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS)
                {
                    ((IServerWorldAccessor)worldIn).CreateExplosion(posIn, EnumBlastType.OreBlast, BlastRadiusDamageBlock, BlastRadiusDamageBlock + 1, 1f);
                }

                if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES)
                {
                    ((IServerWorldAccessor)worldIn).CreateExplosion(posIn, EnumBlastType.EntityBlast, BlastRadiusDamageEntity, BlastRadiusDamageEntity + 1, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Builds a cube reaching ceil(BlastRadiusDamageBlock) in every direction, 5 with the default
    /// radius and so 11 blocks wide. It returns true as soon as one claim intersects it. The cast
    /// to ICoreServerAPI ties this to the server.
    /// </summary>
    public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
    {
        int radiusCheck = (int)Math.Ceiling(BlastRadiusDamageBlock);

        Cuboidi radiusPos = new(posIn.AddCopy(-radiusCheck, -radiusCheck, -radiusCheck), posIn.AddCopy(radiusCheck, radiusCheck, radiusCheck));
        List<LandClaim> claims = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
        for (int i = 0; i < claims.Count; i++)
        {
            if (claims[i].Intersects(radiusPos))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cost is the distance divided by five blocks per essence, times the runestone tier when that
    /// tier is 2 or more. A light or dark provider then raises or lowers it by 25 percent depending
    /// on the hour, and the global config modifier scales the result. With no provider it returns
    /// 0. Otherwise the result is never below 1.
    /// </summary>
    public int CalculateEssenceTravelCost(BlockPos startinglocationIn, BlockPos destinationlocationIn)
    {
        if (ConnectedEssenceProviderPos == null)
        {
            EssenceTravelCost = 0;
            return EssenceTravelCost;
        }

        int providerBonus = 0;
        float providerModifier = 0.25f;

        int newDistance;
        // Different dimensions use CrossDimensionGatewayEssenceCost as the distance. Within one
        // dimension the distance is truncated to whole blocks.
        if (startinglocationIn.dimension != destinationlocationIn.dimension)
        {
            newDistance = CrossDimensionGatewayEssenceCost;
        }
        else
        {
            newDistance = (int)startinglocationIn.DistanceTo(destinationlocationIn);
        }

        // Hours 6 up to 18 count as day and all others as night, so exactly one of the two
        // adjustments below applies.
        double currentHourOfDay = Api.World.Calendar.HourOfDay;
        bool isDayTime = currentHourOfDay >= 6 && currentHourOfDay < 18;
        bool isNightTime = currentHourOfDay < 6 || currentHourOfDay >= 18;

        // The provider type picks the bonus: obelisk 0, prism 1 (light), void 2 (dark), nexus 3
        // (whatever type the nexus reports). Bonus 0 changes nothing.
        Block blockProvider = Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension));
        if (blockProvider != null && blockProvider is BlockStationObeliskRM)
        {
            providerBonus = 0;
        }
        if (blockProvider != null && blockProvider is BlockStationCelestialPrismRM)
        {
            providerBonus = 1;
        }
        if (blockProvider != null && blockProvider is BlockStationDevouringVoidRM)
        {
            providerBonus = 2;
        }
        if (blockProvider != null && blockProvider is BlockStationEssenceNexusRM)
        {
            providerBonus = 3;
        }

        // Tiers 2 and 3 divide by 5 times the tier, and tiers 0 and 1 divide by 5. A 100-block
        // trip costs 10 at tier 2, 6 at tier 3 after integer division, and 20 at tier 0 or 1.
        if (RunestoneTierCaps >= 3)
        {
            EssenceTravelCost = newDistance / (BaseTravelDistancePerEssence * RunestoneTierCaps);
        }
        else if (RunestoneTierCaps >= 2)
        {
            EssenceTravelCost = newDistance / (BaseTravelDistancePerEssence * RunestoneTierCaps);
        }
        else
        {
            EssenceTravelCost = newDistance / BaseTravelDistancePerEssence;
        }

        // Light is cheaper by day and dearer by night. The 25 percent is truncated, so a cost of
        // 10 becomes 10 - 2 = 8 by day or 10 + 2 = 12 by night. Dark does the reverse.
        if (providerBonus == 1)
        {
            if (isDayTime)
            {
                EssenceTravelCost -= (int)(EssenceTravelCost * providerModifier);
            }
            if (isNightTime)
            {
                EssenceTravelCost += (int)(EssenceTravelCost * providerModifier);
            }
        }

        if (providerBonus == 2)
        {
            if (isDayTime)
            {
                EssenceTravelCost += (int)(EssenceTravelCost * providerModifier);
            }
            if (isNightTime)
            {
                EssenceTravelCost -= (int)(EssenceTravelCost * providerModifier);
            }
        }

        // A nexus applies the light or dark rule according to its own
        // CurrentLinkedEssenceProvider. A neutral or empty nexus gets no adjustment.
        if (providerBonus == 3)
        {
            BlockEntityStationEssenceNexusRM? essencenexusBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationEssenceNexusRM?>(ConnectedEssenceProviderPos.AsBlockPos);
            if (essencenexusBE != null)
            {
                if (essencenexusBE.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                {
                    if (isDayTime)
                    {
                        EssenceTravelCost -= (int)(EssenceTravelCost * providerModifier);
                    }
                    if (isNightTime)
                    {
                        EssenceTravelCost += (int)(EssenceTravelCost * providerModifier);
                    }
                }

                if (essencenexusBE.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                {
                    if (isDayTime)
                    {
                        EssenceTravelCost += (int)(EssenceTravelCost * providerModifier);
                    }
                    if (isNightTime)
                    {
                        EssenceTravelCost -= (int)(EssenceTravelCost * providerModifier);
                    }
                }
            }
        }

        // The global modifier is applied last and truncated, and any result of 0 or less becomes
        // 1. A 3-block trip gives 3 / 5 = 0 and is still charged 1.
        int essenceModifier = (int)(EssenceTravelCost * DravoLor.config.GATEWAY_ESSENCECOST_GLOBALMODIFIER);

        if (!(essenceModifier > 0)) essenceModifier = 1;
        return essenceModifier;
    }

    /// <summary>
    /// Server only. It charges the trip to the current destination from the linked provider and
    /// returns false when there is no provider, no destination or too little essence. After a
    /// successful charge it stores the amount paid and the provider's new balance, and it marks the
    /// block dirty so clients see both.
    /// </summary>
    public bool TryConsumeEssenceForGatewayTravel()
    {
        if (Api == null || Api.World.Side.IsClient() || ConnectedEssenceProviderPos == null || CurrentDestinationGatewayPos == null)
        {
            return false;
        }

        // The destination dimension is stored apart from its position, and it is combined here so
        // a cross-dimension trip takes the fixed cross-dimension distance.
        BlockPos destinationPos = new(
            CurrentDestinationGatewayPos.X,
            CurrentDestinationGatewayPos.Y,
            CurrentDestinationGatewayPos.Z,
            CurrentDestinationGatewayDimension);

        int travelCost = CalculateEssenceTravelCost(Pos, destinationPos);
        if (!(travelCost > 0))
        {
            return false;
        }

        // TryConsumeEssenceFromConnectedProvider makes the charge, and a false result leaves
        // EssenceTravelCost and the balance unchanged.
        if (!TryConsumeEssenceFromConnectedProvider(travelCost))
        {
            return false;
        }

        EssenceTravelCost = travelCost;
        EssenceProviderAvailableEssenceAmount = GetConnectedProviderAvailableEssence();
        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// Server only. It clears the pedestal's back-link only when that pedestal still points at this
    /// core, so a pedestal since linked to another core keeps its link. On the server the core's
    /// own link is always cleared.
    /// </summary>
    private void DisconnectGatewayPedestal()
    {
        if (Api == null || Api.Side != EnumAppSide.Server || ConnectedGatewayPedestalPos == null)
        {
            return;
        }

        BlockEntityStationGatewayPedestalRM? gatewaypedestalBE = Api.World.BlockAccessor.GetBlockEntity<BlockEntityStationGatewayPedestalRM>(ConnectedGatewayPedestalPos.AsBlockPos);
        if (gatewaypedestalBE != null && gatewaypedestalBE.ConnectedGatewayCorePos != null && gatewaypedestalBE.ConnectedGatewayCorePos.Equals(Pos.AsVec3i))
        {
            RMHelpers.RunBlockParticleSpawning(Api.World, ConnectedGatewayPedestalPos.X, ConnectedGatewayPedestalPos.Y, ConnectedGatewayPedestalPos.Z, EParticleSpellEffects.toolresonatordisconnect.ToString(), 3f);
            gatewaypedestalBE.ConnectedGatewayCorePos = null;
            gatewaypedestalBE.MarkDirty(true);
        }

        ConnectedGatewayPedestalPos = null;
    }
}
