/*
 * Runs a furnace block entity that takes a catalyst stack in slot 0. It matches the catalyst
 * against recipes chosen by the kind of essence provider linked at ConnectedEssenceProviderPos,
 * and once the recipe time has passed it puts the result into slots 11 to 18 and draws essence
 * from that provider. Two 500 ms ticks drive it: OnGameTick500 works out the provider kind and
 * swaps the five body material names, and OnGameTickEssenceProcessing loads a recipe, counts time
 * and hands off to ConsumeEssenceAndItemInputToProcessOutput, which only does work on the server.
 * The EssenceInfusion and processing properties are state shared between these ticks, the info
 * box, the dialog and the save tree; EssenceInfusionTotalTimeToCompleteRecipe of 0 means no recipe
 * is loaded. On the client, meshes for the displayed catalyst and for the furnace body are cached
 * and drawn in OnTesselation, and sneaking interactions highlight missing parts of multiblock
 * structures read from the block's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.slot.thaumicfoundry;
using dravolor.src.network.messages.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.essence;
using dravolor.src.system.essence.patches;
using dravolor.src.system.essence.patches.everyworld;
using dravolor.src.system.essence.patches.everyworld.rustrift;
using dravolor.src.system.essence.patches.everyworld.vanilla;
using dravolor.src.system.essence.patches.normal;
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

namespace dravolor.src.common.blockentity.station;

/// <summary>
/// Relies on members inherited from BEMSEssenceConsumerRM, such as PowerStatus,
/// ConnectedEssenceProviderPos, capi, invDialog, msHighlighted, the four msPossibleList lists,
/// MaxSlots, inventory and AttributeTransformCode.
/// </summary>
public class BlockEntityStationArclightFurnaceRM : BEMSEssenceConsumerRM
{
    /// <summary>
    /// Set only on the client, when TryOpenOutputInventoryGui creates the output dialog. While it
    /// exists, slot changes and received trees push the processing values into its Attributes, and
    /// OnBlockRemoved closes, disposes and clears it.
    /// </summary>
    private GuiDialogStationArclightFurnaceRM clientDialog;

    /// <summary>
    /// The item or block currently being tesselated by getOrCreateMesh. The texture indexer reads
    /// it, so it has to be set before TesselateItem is called with this block entity as the texture
    /// source.
    /// </summary>
    protected CollectibleObject nowTesselatingObj;
    /// <summary>
    /// Placement matrices built by genTransformationMatrices inside updateMeshes, one for each of
    /// slots 0 to 3; OnTesselation reads entry 0 for the input slot. It stays null until
    /// updateMeshes has run on the client.
    /// </summary>
    protected float[][] tfMatrices;

    public static string NAME { get; } = "BlockEntityStationArclightFurnaceRM";

    /// <summary>
    /// Feeds the MeshCache key and resolves to InventoryClassName, so every block entity reporting
    /// the same class name shares one display mesh cache.
    /// </summary>
    public virtual string ClassCode => InventoryClassName;

    /// <summary>
    /// Equals the inventory's slot count (64), so updateMeshes and the event bus handler walk every
    /// slot, not just the input.
    /// </summary>
    public virtual int DisplayedItems => Inventory.Count;

    /// <summary>
    /// Seconds of infusion accumulated. Each processing tick adds its dt (about 0.5), and a craft
    /// completes once the floor of this value reaches EssenceInfusionTotalTimeToCompleteRecipe. It
    /// returns to 0 on completion, when the output is full, or through ResetEssenceAndItemInfo.
    /// </summary>
    public float EssenceProcessingTimeCurrent { get; set; }
    public float EssenceProcessingTimeMax { get; set; }
    /// <summary>
    /// Holds the name of an ELinkedEssenceProvider value (none, neutral, light or dark), kept
    /// current by OnGameTick500. Code compares it with .Equals, so it needs the non-null value
    /// Initialize gives it.
    /// </summary>
    public string CurrentLinkedEssenceProvider { get; set; }
    /// <summary>
    /// Compared with CurrentLinkedEssenceProvider on each processing tick. A mismatch discards the
    /// loaded recipe and progress, and then the two are made equal again.
    /// </summary>
    public string PreviousLinkedEssenceProvider { get; set; }
    public float EssenceProcessingItemCost { get; set; }
    /// <summary>
    /// Seconds the loaded recipe needs per item. 0 is the sentinel for no recipe loaded, which both
    /// the processing tick and ResetEssenceAndItemInfo test.
    /// </summary>
    public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }
    public string EssenceInfusionRequiredEssenceType { get; set; }
    public int EssenceInfusionRequiredEssenceAmount { get; set; }
    /// <summary>
    /// Asset code of the result. Wherever a stack is built from it, it is resolved first as an item
    /// and then as a block.
    /// </summary>
    public string EssenceInfusionOutputItemId { get; set; }
    public int EssenceInfusionOutputAmount { get; set; }
    /// <summary>
    /// Copy of the essence stored at the linked provider. The processing tick refreshes it from
    /// whichever provider entity stands at ConnectedEssenceProviderPos, OnGameTick500 may set it
    /// from a nexus lacrima, and it is compared with EssenceInfusionRequiredEssenceAmount before
    /// time is counted.
    /// </summary>
    public float EssenceProviderAvailableEssenceAmount { get; set; }

    protected string ThaumicWorkbenchInventoryIDTextOnly => "thaumicworkbenchinventoryid";
    /// <summary>
    /// Attribute keys read from soulbound armor inputs and written onto newly created output
    /// stacks, so the result stays bound to the same player id.
    /// </summary>
    protected string AttributeIsSoulboundTextOnly => "item-attribute-soulbound_rm";
    protected string AttributeSoulboundPlayerIDTextOnly => "item-attribute-soulbound-playerid_rm";

    /// <summary>
    /// Comes from ObjectCacheUtil on the Api under "meshesDisplay-" plus ClassCode, so the
    /// dictionary outlives single block entities and is shared by all furnaces. Entries are keyed
    /// by getMeshCacheKey, which gives one mesh per collectible code unless the collectible
    /// supplies its own key.
    /// </summary>
    protected Dictionary<string, MeshData> MeshCache
    {
        get
        {
            // GetOrCreate runs the factory only when no dictionary is stored under the key yet;
            // later reads return the same instance.
            return ObjectCacheUtil.GetOrCreate(
                Api,
                "meshesDisplay-" + ClassCode,
                () => new Dictionary<string, MeshData>());
        }
    }

    /// <summary>
    /// Texture source used while TesselateItem runs in getOrCreateMesh. It resolves a texture code
    /// for nowTesselatingObj through the fallbacks below and returns its block atlas position
    /// through getOrCreateTexPos.
    /// </summary>
    public override TextureAtlasPosition this[string textureCode]
    {
        get
        {
            // An Item supplies its own Textures; anything else is taken to be a Block, so
            // nowTesselatingObj must hold one or the other before tesselation starts.
            IDictionary<string, CompositeTexture> tex = ((nowTesselatingObj as Item)?.Textures ??   // If item: use the item.Textures
                                    (nowTesselatingObj as Block)!.Textures)    // otherwise use the block.Textures
                ;

            AssetLocation texturePath = null;

            // 1. exact match, 2. generic 'all' texture
            if (tex.TryGetValue(textureCode, out CompositeTexture ctex)
                ||
                tex.TryGetValue("all", out ctex))
            {
                // The baked name, not the base path, is what gets looked up in the atlas.
                texturePath = ctex.Baked.BakedName;
            }

            // 3. As a fall back, check if it's defined on the shape
            if (texturePath == null)
                nowTesselatingShape?.Textures.TryGetValue(textureCode, out texturePath);

            // 4. Ok, no texture found. In that case create a new asset location from the texture code
            if (texturePath == null)
                texturePath = new AssetLocation(textureCode);

            // getOrCreateTexPos may insert the texture into the block atlas if it is not there
            // yet.
            return getOrCreateTexPos(texturePath);
        }
    }

    /// <summary>
    /// Five material names passed to the block's GenMesh for the furnace body. OnGameTick500
    /// switches all five together to the obelisk-, celestialprism- or devouringvoid- prefixed
    /// names, or back to these defaults. getMesh joins them into the body mesh cache key, and they
    /// are saved under material1 to material5.
    /// </summary>
    public string swappablematerial1 = "material1";
    public string swappablematerial2 = "material2";
    public string swappablematerial3 = "material3";
    public string swappablematerial4 = "material4";
    public string swappablematerial5 = "material5";

    /// <summary>
    /// Index of the catalyst slot. The constructor gives this index an
    /// ItemSlotArclightFurnaceInput, and selection box 3 maps to it because the interaction code
    /// subtracts 3 from the box index.
    /// </summary>
    public int SlotInput = 0;

    /// <summary>
    /// Builds a fresh array of 0 to 63 on every read; callers use it as a membership test with
    /// Contains.
    /// </summary>
    public int[] UsableSlots
    {
        get
        {
            int[] usableSlots = new int[64];
            for (int i = 0; i < 64; i++)
            {
                usableSlots[i] = i;
            }

            return usableSlots;
        }
    }

    /// <summary>
    /// Builds the result slots 11 to 18 on every read: i = 0 gives 11 and i = 7 gives 18. Output
    /// placement, the fragment roll and CanOutputItem all scan them in this order.
    /// </summary>
    public int[] UsableOutputSlots
    {
        get
        {
            int[] usableSlots = new int[8];
            for (int i = 0; i < 8; i++)
            {
                usableSlots[i] = 11 + i;
            }

            return usableSlots;
        }
    }

    /// <summary>
    /// Y rotation in radians used for the shelf matrix in initShelf; OnTransformed(tree, ...)
    /// adjusts the saved value when the block is rotated.
    /// </summary>
    public float MeshAngleRad { get; set; }

    /// <summary>
    /// Set in initShelf from the block's GetOrCreateMesh; Initialize rebuilds it when a type is
    /// known but no mesh exists yet.
    /// </summary>
    private MeshData mesh;

    /// <summary>
    /// type and material come from the placing stack's attributes in OnBlockPlaced and select the
    /// shelf mesh.
    /// </summary>
    private string type;
    private string material;
    /// <summary>
    /// Matrix that rotates by MeshAngleRad about the block centre: translate to 0.5, rotate, then
    /// translate back. It is computed alongside mesh.
    /// </summary>
    private float[] mat;

    public float GetModelOffsetX = 0.06f;
    public float GetModelOffsetZ = 0.02f;
    public float GetModelOffsetY = 0.46f;

    /// <summary>
    /// Sets up the 64-slot inventory before Initialize runs. The slot factory gives index 0 the
    /// input slot class and every other index an ItemSlotOutput, then slot changes and open/close
    /// events are hooked.
    /// </summary>
    public BlockEntityStationArclightFurnaceRM()
    {
        MaxSlots = 64;
        inventory = new InventoryGeneric(
            MaxSlots,
            null,
            null,
            (int id, InventoryGeneric self) =>
            {
                if (id == SlotInput)
                {
                    return new ItemSlotArclightFurnaceInput(self);
                }
                else
                {
                    return new ItemSlotOutput(self);
                }
            }
        );
        // Each slot change goes through OnSlotModified, which refreshes the block reference, the
        // dialog values and the meshes.
        inventory.SlotModified += OnSlotModified;
        inventory.OnInventoryClosed += OnInventoryClosed;
        inventory.OnInventoryOpened += OnInvOpened;
    }

    /// <summary>
    /// Gives the provider names defaults, binds the inventory to this position, loads the four
    /// multiblock structure lists from block attributes and starts the ticks. It then normalises
    /// PowerStatus and, on the client, builds meshes and listens to the event bus.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        capi = api as ICoreClientAPI;
        // ??= keeps any value already loaded by FromTreeAttributes; only a missing one becomes
        // none. Previous starts equal to Current, so the first processing tick does not treat it
        // as a provider change.
        CurrentLinkedEssenceProvider ??= ELinkedEssenceProvider.none.ToString();
        PreviousLinkedEssenceProvider ??= CurrentLinkedEssenceProvider;

        inventory.Pos = Pos;
        // The inventory id embeds the coordinates, for example
        // arclightfurnaceinventoryid-100/64/-20, so each furnace's inventory has its own id.
        inventory.LateInitialize("arclightfurnaceinventoryid" + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

        // Each of the four attribute arrays is optional. Every entry is deserialised into a
        // MultiblockStructure, prepared with InitForUse(0), and added to the matching inherited
        // list, which Interact later chooses by the block code.
        if (Block.Attributes != null)
        {
            if (Block.Attributes["multiblockStructuresAlteration"].Exists)
            {
                foreach (var obj in Block.Attributes["multiblockStructuresAlteration"].AsArray())
                {
                    var ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    msPossibleListAlteration.Add(ms);
                }
            }

            if (Block.Attributes["multiblockStructuresInvocation"].Exists)
            {
                foreach (var obj in Block.Attributes["multiblockStructuresInvocation"].AsArray())
                {
                    var ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    msPossibleListInvocation.Add(ms);
                }
            }

            if (Block.Attributes["multiblockStructuresEnchantment"].Exists)
            {
                foreach (var obj in Block.Attributes["multiblockStructuresEnchantment"].AsArray())
                {
                    var ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    msPossibleListEnchantment.Add(ms);
                }
            }

            if (Block.Attributes["multiblockStructuresConjuration"].Exists)
            {
                foreach (var obj in Block.Attributes["multiblockStructuresConjuration"].AsArray())
                {
                    var ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    msPossibleListConjuration.Add(ms);
                }
            }
        }

        // Both ticks run every 500 ms on server and client; the dt passed in is elapsed seconds,
        // so about 0.5 per call.
        RegisterGameTickListener(OnGameTick500, 500);
        RegisterGameTickListener(OnGameTickEssenceProcessing, 500);

        if (api.World.Side.IsClient())
        {
            // Highlights exist only where a player sees them, so this tick is registered on the
            // client alone.
            RegisterGameTickListener(OnGameTickHighlights, 500);
        }

        // A status that is missing, or still at the oculus core's incomplete value, becomes the
        // furnace's idle status, so later .Equals calls on PowerStatus have a value to work with.
        if (PowerStatus == null || PowerStatus == EOculusCorePowerStatus.incomplete.ToString())
        {
            PowerStatus = EArclightFurnacePowerStatus.idle.ToString();
        }

        // type is set only by OnBlockPlaced, so this rebuild applies when a type was already set
        // before Initialize ran.
        if (mesh == null && type != null)
        {
            initShelf();
        }

        // capi is non-null only on the client, where meshes are built and the transform events are
        // listened for at priority 0.5.
        if (capi != null)
        {
            updateMeshes();
            api.Event.RegisterEventBusListener(OnEventBusEvent, 0.5);
        }
    }

    /// <summary>
    /// Reacts to the three transform events by dropping the cached display mesh of every filled
    /// slot and rebuilding, so edited transforms show up. Any other event returns at once.
    /// </summary>
    void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
    {
        if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms")
        {
            return;
        }

        // Skips work when the inventory is empty or the local player is more than 20 blocks away,
        // so distant furnaces do not rebuild on every edit.
        if (capi == null || Inventory.Empty) return;
        var pos = capi.World.Player.Entity.Pos;
        if (Pos.DistanceTo(pos.X, pos.Y, pos.Z) > 20) return;

        for (int i = 0; i < DisplayedItems; i++)
        {
            if (!Inventory[i].Empty)
            {
                string cachekey = getMeshCacheKey(Inventory[i]);
                // MeshCache is shared, so removing the key also drops it for every other furnace
                // that shows the same collectible.
                MeshCache.Remove(cachekey);
            }
        }

        updateMeshes();

        // Asks for a redraw so OnTesselation picks up the rebuilt meshes.
        MarkDirty(true);
    }

    /// <summary>
    /// Does something only when the block is a BlockStationThaumicFoundryCoreRM and a type is set.
    /// On the client it fetches the shelf mesh and its rotation matrix; on both sides it sets the
    /// stack size to 0 for any slot index not in UsableSlots.
    /// </summary>
    private void initShelf()
    {
        if (Api != null && type != null && Block is BlockStationThaumicFoundryCoreRM)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                mesh = ((BlockStationThaumicFoundryCoreRM)Block).GetOrCreateMesh(type, material);
                mat = Matrixf.Create().Translate(0.5f, 0.5f, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, -0.5f, -0.5f)
                    .Values;
            }

            var usablesolts = UsableSlots;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!usablesolts.Contains(i)) Inventory[i].MaxSlotStackSize = 0;
            }
        }
    }

    /// <summary>
    /// Builds the hover text. Players without the magic flag see only a lock message. Others see
    /// the link count, provider details while sneaking, an animated status line and a hint, and
    /// while an item is in the input also progress, cost, times, output and essence warnings.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // The flag must both exist and be true; otherwise the lock message is the only line
        // appended.
        if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
            !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            return;
        }

        dsc.AppendLine("================================");
        if (Block != null)
        {
            // The count can only be 0 or 1, since only ConnectedEssenceProviderPos is checked; the
            // extra "full" text is added when it is 1.
            int stations = 0;
            if (ConnectedEssenceProviderPos != null) stations++;
            if (stations == 1)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " +
                               stations + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
            }
            else
            {
                dsc.AppendLine(
                    Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + stations);
            }

            dsc.AppendLine("================================");

            // Provider name, distance and position appear only while the player sneaks and a
            // provider is linked.
            if (forPlayer.Entity.Controls.Sneak && stations > 0)
            {
                AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);

                dsc.AppendLine("================================");
            }
        }

        // Three variants with one to three dots. The unknown text is the default and is replaced
        // by the idle or essenceinfusion text when PowerStatus names one of those.
        var dots = new[]
        {
            Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + ".",
            Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + "..",
            Lang.Get("dravolor:tooltip-block-arclightfurnace-status-unknown") + "..."
        };
        if (PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
        {
            dots = new[]
            {
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + ".",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + "..",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-idle") + "..."
            };
        }

        if (PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
        {
            dots = new[]
            {
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + ".",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + "..",
                Lang.Get("dravolor:tooltip-block-arclightfurnace-status-essenceinfusion") + "..."
            };
        }

        // Picks a variant from whole seconds of world time modulo 3, so the dots change once per
        // second: 7300 ms gives 7, and 7 % 3 = 1, the two-dot variant.
        dsc.AppendLine(dots[((int)(Api.World.ElapsedMilliseconds / 1000)) % 3]);

        // The hint depends on the link first, and then on whether the input slot holds anything.
        if (ConnectedEssenceProviderPos == null)
        {
            dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Connect to an essence generator.</font>"));
        }
        else
        {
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

        // Progress lines show only while an item waits and the floored elapsed time is still below
        // the recipe time. With no recipe loaded the time is 0, so this block is skipped.
        if (!Inventory[SlotInput].Empty &&
            EssenceInfusionTotalTimeToCompleteRecipe > (int)Math.Floor(EssenceProcessingTimeCurrent))
        {
            dsc.AppendLine(Lang.Get("Processing: <font color=\"#99c9f9\">{0} x{1}</font>",
                Inventory[SlotInput].GetStackName(), Inventory[SlotInput].StackSize));
            dsc.AppendLine(Lang.Get("Essence Cost: <font color=\"#99c9f9\">{0}</font>",
                EssenceInfusionRequiredEssenceAmount));
            dsc.AppendLine("================================");
            dsc.AppendLine(Lang.Get("Time Remaining: <font color=\"#99c9f9\">{0}</font>",
                RMReferences.CalculateTime(EssenceInfusionTotalTimeToCompleteRecipe,
                    (float)Math.Floor(EssenceProcessingTimeCurrent))));
            // Total Time multiplies the per-item time by the stack size: a 10 s recipe with 4
            // items passes 40, together with the same floored elapsed time given to the
            // remaining-time line.
            dsc.AppendLine(Lang.Get("Total Time: <font color=\"#99c9f9\">{0}</font>",
                RMReferences.CalculateTime(
                    EssenceInfusionTotalTimeToCompleteRecipe * Inventory[SlotInput].StackSize,
                    (float)Math.Floor(EssenceProcessingTimeCurrent))));

            // The output id is resolved as an item first, then as a block. If neither exists, the
            // id is logged and the rest of the info box is not written.
            var location = new AssetLocation(EssenceInfusionOutputItemId);
            var item = Api.World.GetItem(location);
            var block = Api.World.GetBlock(location);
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
                RMReferences.Logger("Could not resolve item or block for: " + location);
                return;
            }

            dsc.AppendLine(Lang.Get("Output: <font color=\"#99c9f9\">{0} x{1}</font>",
                outputStack.GetName(), EssenceInfusionOutputAmount));
            dsc.AppendLine("================================");
        }

        // A required amount of 0 with a filled input means no recipe was loaded for this catalyst.
        // The text then depends on whether a nexus entity stands at the linked position.
        if (!Inventory[SlotInput].Empty && EssenceInfusionRequiredEssenceAmount == 0)
        {
            if (ConnectedEssenceProviderPos != null)
            {
                var tile = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                    BlockEntityStationEssenceNexusRM;
                if (tile != null)
                {
                    dsc.AppendLine("<font color=\"#ff8484\">No essence lacrima detected.</font>");
                }
                else
                {
                    dsc.AppendLine("<font color=\"#ff8484\">No essence generator linked.</font>");
                }
            }
            else
            {
                dsc.AppendLine("<font color=\"#ff8484\">No essence generator linked.</font>");
            }
        }

        // Reads stored essence from whichever of the four provider entity types is at the linked
        // position; if every cast fails the amount stays 0. The warning appears when the loaded
        // cost exceeds the amount read.
        if (!Inventory[SlotInput].Empty && ConnectedEssenceProviderPos != null)
        {
            var currentEssenceAmount = 0;

            var tileObelisk = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                BlockEntityStationObeliskRM;
            if (tileObelisk != null)
            {
                currentEssenceAmount = tileObelisk.StoredEssenceCurrent;
            }

            var tilePrism = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                BlockEntityStationCelestialPrismRM;
            if (tilePrism != null)
            {
                currentEssenceAmount = tilePrism.StoredEssenceCurrent;
            }

            var tileVoid = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                BlockEntityStationDevouringVoidRM;
            if (tileVoid != null)
            {
                currentEssenceAmount = tileVoid.StoredEssenceCurrent;
            }

            var tileNexus = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                BlockEntityStationEssenceNexusRM;
            if (tileNexus != null)
            {
                currentEssenceAmount = tileNexus.StoredEssenceCurrent;
            }

            if (EssenceInfusionRequiredEssenceAmount > currentEssenceAmount)
            {
                dsc.AppendLine(Lang.Get("<font color=\"#ff8484\">Not enough essence to process!</font>"));
            }
        }
    }

    /// <summary>
    /// Appends the linked block's placed name with its distance rounded to one decimal, then its
    /// position relative to the map centre. X and Z have half the map size subtracted, so on a map
    /// 1,024,000 wide, X 512,100 shows as 100; Y is shown unchanged.
    /// </summary>
    public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
    {
        if (posIn != null)
        {
            dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor
                .GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z))
                .GetPlacedBlockName(
                    Api.World,
                    new BlockPos(posIn.X, posIn.Y, posIn.Z))) + " ]</font> " +
                           Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
            dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" +
                           (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) +
                           ", " + posIn.Y +
                           ", " + (posIn.Z - Api.World.BlockAccessor
                               .MapSizeZ / 2) +
                           "</font>");
        }
    }

    /// <summary>
    /// Restores inventory, materials, status and all infusion fields from the keys ToTreeAttributes
    /// writes, each with a default for missing keys. On the client it then redraws, refreshes an
    /// open dialog and rebuilds meshes.
    /// </summary>
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        // AfterBlocksLoaded needs the world, which is reachable only once Api is set; on a load
        // before Initialize this step is skipped.
        if (Api != null)
        {
            inventory.AfterBlocksLoaded(Api.World);
        }

        swappablematerial1 = tree.GetString("material1", "material1");
        swappablematerial2 = tree.GetString("material2", "material2");
        swappablematerial3 = tree.GetString("material3", "material3");
        swappablematerial4 = tree.GetString("material4", "material4");
        swappablematerial5 = tree.GetString("material5", "material5");

        // A missing status loads as idle. Missing provider names load as null, and Initialize then
        // replaces them with none.
        PowerStatus = tree.GetString("blockentity-station-powerstatus_rm", EArclightFurnacePowerStatus.idle.ToString());

        EssenceProcessingTimeCurrent =
            tree.GetFloat("blockentity-arclightfurnace-essenceprocessingtimecurrent_rm", 0f);
        EssenceProcessingTimeMax =
            tree.GetFloat("blockentity-arclightfurnace-essenceprocessingtimemax_rm", 0f);
        CurrentLinkedEssenceProvider =
            tree.GetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm", null);
        PreviousLinkedEssenceProvider =
            tree.GetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm", null);
        EssenceProcessingItemCost =
            tree.GetFloat("blockentity-arclightfurnace-essenceprocessingitemcost_rm", 0f);
        EssenceInfusionTotalTimeToCompleteRecipe =
            tree.GetInt("blockentity-arclightfurnace-essenceinfusion-totaltimetocompleterecipe_rm", 0);
        EssenceInfusionRequiredEssenceType =
            tree.GetString("blockentity-arclightfurnace-essenceinfusion-requiredessencetype_rm", null);
        EssenceInfusionRequiredEssenceAmount =
            tree.GetInt("blockentity-arclightfurnace-essenceinfusion-requiredessenceamount_rm", 0);
        EssenceInfusionOutputItemId =
            tree.GetString("blockentity-arclightfurnace-essenceinfusion-outputitemid_rm", null);
        EssenceInfusionOutputAmount =
            tree.GetInt("blockentity-arclightfurnace-essenceinfusion-outputamount_rm", 0);

        // Server copies skip this. The client redraws because the received tree may have changed
        // materials or the displayed item.
        if (Api != null && Api.Side == EnumAppSide.Client)
        {
            MarkDirty(true);
            if (clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            }

            updateMeshes();
        }
    }

    /// <summary>
    /// Writes the inventory as a subtree and every field under the keys FromTreeAttributes reads,
    /// so both methods must change together when a field is added or renamed.
    /// </summary>
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        var mytree = new TreeAttribute();
        inventory.ToTreeAttributes(mytree);
        tree["inventory"] = mytree;

        tree.SetString("material1", swappablematerial1);
        tree.SetString("material2", swappablematerial2);
        tree.SetString("material3", swappablematerial3);
        tree.SetString("material4", swappablematerial4);
        tree.SetString("material5", swappablematerial5);

        tree.SetString("blockentity-station-powerstatus_rm", PowerStatus);

        tree.SetFloat("blockentity-arclightfurnace-essenceprocessingtimecurrent_rm",
            EssenceProcessingTimeCurrent);
        tree.SetFloat("blockentity-arclightfurnace-essenceprocessingtimemax_rm", EssenceProcessingTimeMax);
        tree.SetString("blockentity-arclightfurnace-currentlinkedessenceprovider_rm",
            CurrentLinkedEssenceProvider);
        tree.SetString("blockentity-arclightfurnace-previouslinkedessenceprovider_rm",
            PreviousLinkedEssenceProvider);
        tree.SetFloat("blockentity-arclightfurnace-essenceprocessingitemcost_rm",
            EssenceProcessingItemCost);
        tree.SetInt("blockentity-arclightfurnace-essenceinfusion-totaltimetocompleterecipe_rm",
            EssenceInfusionTotalTimeToCompleteRecipe);
        tree.SetString("blockentity-arclightfurnace-essenceinfusion-requiredessencetype_rm",
            EssenceInfusionRequiredEssenceType);
        tree.SetInt("blockentity-arclightfurnace-essenceinfusion-requiredessenceamount_rm",
            EssenceInfusionRequiredEssenceAmount);
        tree.SetString("blockentity-arclightfurnace-essenceinfusion-outputitemid_rm",
            EssenceInfusionOutputItemId);
        tree.SetInt("blockentity-arclightfurnace-essenceinfusion-outputamount_rm",
            EssenceInfusionOutputAmount);
    }

    public override InventoryBase Inventory => inventory;
    /// <summary>
    /// Also used as ClassCode, so it names the shared MeshCache entry.
    /// </summary>
    public override string InventoryClassName => "StationThaumicWorkbenchContents";

    /// <summary>
    /// Title handed to the output dialog when TryOpenOutputInventoryGui creates it.
    /// </summary>
    public virtual string DialogTitle => Lang.Get("Output");

    private void OnInvOpened(IPlayer player)
    {
    }

    /// <summary>
    /// When the output inventory closes, this clears structure highlights for that player on the
    /// client, disposes the inventory dialog, rebuilds meshes and marks the chunk modified so the
    /// change is saved.
    /// </summary>
    private void OnInventoryClosed(IPlayer player)
    {
        if (Api.Side == EnumAppSide.Client)
        {
            msHighlighted?.ClearHighlights(Api.World, player);
        }

        invDialog?.Dispose();
        invDialog = null;

        updateMeshes();
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    /// <summary>
    /// Refreshes the cached Block from the world before anything reads it, pushes processing values
    /// to an open client dialog, rebuilds meshes and marks the chunk modified.
    /// </summary>
    private void OnSlotModified(int slot)
    {
        Block = Api.World.BlockAccessor.GetBlock(Pos);
        if (Api is ICoreClientAPI && clientDialog != null)
        {
            SetDialogValues(clientDialog.Attributes);
        }

        updateMeshes();
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    public int getInventoryStackLimit()
    {
        return 64;
    }

    /// <summary>
    /// Refuses players without the magic flag, and returns false for resonator, basic wand and
    /// spellcasting tools so those are not handled here. An empty hand or any other item returns
    /// true.
    /// </summary>
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
            !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }

        if (!byPlayer.Entity.RightHandItemSlot.Empty &&
            byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
            (
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM ||
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM
            ))
        {
            return false;
        }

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

    /// <summary>
    /// Copies processing time, maximum time and item cost into a dialog attribute tree. The
    /// thaumicworkbench keys used here are separate from the arclightfurnace keys used for saving.
    /// </summary>
    private void SetDialogValues(ITreeAttribute dialogTree)
    {
        dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm",
            EssenceProcessingTimeCurrent);
        dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingtimemax_rm",
            EssenceProcessingTimeMax);
        dialogTree.SetFloat("blockentity-thaumicworkbench-essenceprocessingitemcost_rm",
            EssenceProcessingItemCost);
    }

    /// <summary>
    /// Closes and disposes the client dialog and unregisters the event bus listener before the base
    /// class removal runs.
    /// </summary>
    public override void OnBlockRemoved()
    {
        if (clientDialog != null)
        {
            clientDialog.TryClose();
            clientDialog?.Dispose();
            clientDialog = null;
        }
        capi?.Event.UnregisterEventBusListener(OnEventBusEvent);

        base.OnBlockRemoved();
    }

    /// <summary>
    /// The player argument is not forwarded; the base call always receives null.
    /// </summary>
    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        base.OnBlockBroken(null);
    }

    /// <summary>
    /// Unregisters the listener as well, so an unloaded entity stops receiving transform events.
    /// </summary>
    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        capi?.Event.UnregisterEventBusListener(OnEventBusEvent);
    }

    /// <summary>
    /// On the Close packet, this closes the inventory for the local client player and disposes the
    /// inventory dialog. Other packet ids are ignored here.
    /// </summary>
    public override void OnReceivedServerPacket(int packetid, byte[] data)
    {
        if (packetid == (int)EnumBlockEntityPacketId.Close)
        {
            (Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
            invDialog?.TryClose();
            invDialog?.Dispose();
            invDialog = null;
        }
    }

    /// <summary>
    /// Reads type and material from the placing stack's attributes (null when there is no stack)
    /// and builds the shelf state through initShelf.
    /// </summary>
    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);

        type = byItemStack?.Attributes.GetString("type");
        material = byItemStack?.Attributes.GetString("material");
        initShelf();
    }

    /// <summary>
    /// Handles an interaction by selection box: boxes 0 to 2 open the output dialog, and box 3 with
    /// an empty hand takes the input stack out. Players without magic, and those holding resonator,
    /// proto wand or spellcasting tools, are refused first.
    /// </summary>
    internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
            !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }

        if (!byPlayer.Entity.RightHandItemSlot.Empty &&
            byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
            (
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM
            ))
        {
            return false;
        }

        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        var candidate = slot.Itemstack;
        var collObj = candidate?.Collectible;
        var isTablet = collObj?.Attributes != null && collObj.Attributes["tabletshelveable"].AsBool(false);
        var isUpgrade1 = collObj?.Attributes != null &&
                         collObj.Attributes["thaumicfoundryupgradeshelveable1"].AsBool(false);

        // Subtracting 3 turns the selection box into a slot index. Box 3 becomes slot 0
        // (SlotInput); boxes 0 to 2 become negative and open the output dialog.
        int blockIndexBasedOnSelectionBox = blockSel.SelectionBoxIndex - 3;
        if (blockIndexBasedOnSelectionBox < 0)
        {
            return TryOpenOutputInventoryGui(byPlayer, blockSel);
        }
        else
        {
            if (blockIndexBasedOnSelectionBox == SlotInput)
            {
                if (slot.Empty)
                {
                    return TryTake(byPlayer, blockSel);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Moves one item from the given slot into the input slot, but only when the selection box maps
    /// to slot 0 and that slot is empty. It marks the entity dirty and returns whether anything
    /// moved.
    /// </summary>
    private bool TryPutInput(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        int blockIndexBasedOnSelectionBox = blockSel.SelectionBoxIndex - 3;

        if (blockIndexBasedOnSelectionBox != SlotInput) return false;

        if (!UsableSlots.Contains(blockIndexBasedOnSelectionBox)) return false;

        for (int i = 0; i < inventory.Count; i++)
        {
            var slotId = blockIndexBasedOnSelectionBox;

            if (inventory[slotId].Empty)
            {
                if (!(player.Entity.RightHandItemSlot.Empty) &&
                    player.Entity.RightHandItemSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                {
                    MarkDirty(true);
                }

                var toMove = slot.TryPutInto(Api.World, inventory[slotId], 1);

                MarkDirty(true);
                return toMove > 0;
            }
        }

        return false;
    }

    private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        int blockIndexBasedOnSelectionBox = blockSel.SelectionBoxIndex - 3;

        return false;
    }

    /// <summary>
    /// Removes the whole input stack and gives as much as fits to the player, playing the block's
    /// place sound, or a default build sound, on success. It drops the rest at the player and
    /// clears any loaded recipe and progress.
    /// </summary>
    private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        int blockIndexBasedOnSelectionBox = blockSel.SelectionBoxIndex - 3;

        if (blockIndexBasedOnSelectionBox != SlotInput) return false;

        if (!inventory[blockIndexBasedOnSelectionBox].Empty)
        {
            var itemstackTake = inventory[blockIndexBasedOnSelectionBox].TakeOutWhole();

            if (byPlayer.InventoryManager.TryGiveItemstack(itemstackTake))
            {
                Api.World.PlaySoundAt(itemstackTake.Block?.Sounds?.Place.Location ??
                                      new AssetLocation("sounds/player/build"),
                    byPlayer.Entity, byPlayer);
            }

            // TryGiveItemstack lowers the stack size by what it placed, so anything left here did
            // not fit and is spawned half a block offset from the player.
            if (itemstackTake.StackSize > 0)
            {
                Api.World.SpawnItemEntity(itemstackTake, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5));
            }

            // The recipe fields describe the removed catalyst; without this reset the next
            // catalyst would keep the old recipe, because a recipe is looked up only while none is
            // loaded.
            ResetEssenceAndItemInfo();
            updateMeshes();
            MarkDirty(true);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Opens or closes the output dialog on the client through toggleInventoryDialogClient and
    /// refuses slot 0's box. It returns false on both sides.
    /// </summary>
    private bool TryOpenOutputInventoryGui(IPlayer byPlayer, BlockSelection blockSel)
    {
        int blockIndexBasedOnSelectionBox = blockSel.SelectionBoxIndex - 3;

        if (blockIndexBasedOnSelectionBox == SlotInput)
        {
            return false;
        }

        if (Api.Side == EnumAppSide.Client)
        {
            toggleInventoryDialogClient(byPlayer, () =>
            {
                // A fresh SyncedTreeAttribute carries the current processing values into the new
                // dialog.
                var dialogTree = new SyncedTreeAttribute();
                SetDialogValues(dialogTree);
                clientDialog = new GuiDialogStationArclightFurnaceRM(DialogTitle, byPlayer.Entity, this, Inventory,
                    Pos,
                    dialogTree,
                    Api as ICoreClientAPI);

                return clientDialog;
            });
        }

        return false;
    }

    /// <summary>
    /// Checks the multiblock structure for this block's school, taken from the first of
    /// conjuration, enchantment, invocation or alteration that appears in the block code path and
    /// has entries. While sneaking it highlights the least complete structure and returns false. A
    /// complete structure with an empty hand while sneaking returns true; everything else returns
    /// false.
    /// </summary>
    public bool Interact(IPlayer byPlayer, bool preferThis)
    {
        var list = new List<MultiblockStructure>();

        if (Block.Code.Path.Contains("conjuration") && msPossibleListConjuration != null &&
            msPossibleListConjuration.Count > 0)
        {
            list = msPossibleListConjuration;
        }
        else if (Block.Code.Path.Contains("enchantment") && msPossibleListEnchantment != null &&
                 msPossibleListEnchantment.Count > 0)
        {
            list = msPossibleListEnchantment;
        }
        else if (Block.Code.Path.Contains("invocation") && msPossibleListInvocation != null &&
                 msPossibleListInvocation.Count > 0)
        {
            list = msPossibleListInvocation;
        }
        else if (Block.Code.Path.Contains("alteration") && msPossibleListAlteration != null &&
                 msPossibleListAlteration.Count > 0)
        {
            list = msPossibleListAlteration;
        }
        else
        {
            return false;
        }

        // Reads the shift key from the player's WorldData, the same input the highlight tick
        // checks.
        bool playerSneaking = byPlayer.WorldData.EntityControls.ShiftKey;
        int[] incompleteSums = new int[list.Count];
        int[] totalBlocks = new int[list.Count];

        int i = 0;
        BlockPos posInt = Pos;
        if (playerSneaking)
        {
            for (int j = 0; j < list.Count; j++)
            {
                // removed is increased once each time InCompleteBlockCount invokes the callback,
                // and the tally goes into totalBlocks.
                int removed = 0;
                int missingBlocks = list[j].InCompleteBlockCount(Api.World, Pos,
                    (haveBlock, wantLoc) => removed++);

                incompleteSums[j] = missingBlocks;
                totalBlocks[j] = removed;
            }

            // Picks the structure with the fewest missing blocks. Because the comparison is
            // strict, a tie keeps the earlier index: counts [3, 1, 1] choose index 1.
            int minIncomplete = Int32.MaxValue;
            for (int j = 0; j < list.Count; j++)
            {
                if (incompleteSums[j] < minIncomplete)
                {
                    minIncomplete = incompleteSums[j];
                    i = j;
                }
            }

            if (incompleteSums[i] > 0)
            {
                msHighlighted = list[i];
            }
        }

        // While sneaking with blocks still missing, the client shows those positions and the
        // interaction ends.
        if (playerSneaking && incompleteSums[i] > 0)
        {
            if (Api.Side == EnumAppSide.Client) msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, posInt);
            return false;
        }

        // Reaching this point means the player is not sneaking or the chosen structure is
        // complete, so any earlier highlight is cleared.
        if (Api.Side == EnumAppSide.Client)
        {
            msHighlighted?.ClearHighlights(Api.World, byPlayer);
        }

        if (!playerSneaking) return false;
        var activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if (activeHotbarSlot.Empty)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Renames block codes in the structure's BlockNumbers using WildcardUtil.WildCardReplace.
    /// Matches are gathered first and renamed in a second loop, because changing the dictionary
    /// while enumerating it would throw.
    /// </summary>
    public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search,
        AssetLocation replace)
    {
        Dictionary<AssetLocation, AssetLocation> searchandreplacelist = new();

        foreach (var val in ms.BlockNumbers)
        {
            var regReplace = WildcardUtil.WildCardReplace(val.Key, search, replace);
            if (regReplace != null)
            {
                searchandreplacelist.Add(val.Key, regReplace);
            }
        }

        foreach (var entry in searchandreplacelist)
        {
            ChangeKeyInDict(ms.BlockNumbers, entry.Key, entry.Value);
        }
    }

    /// <summary>
    /// Moves a value to a new key. If oldKey is absent it returns false and changes nothing; if
    /// newKey already exists, the indexer overwrites its value.
    /// </summary>
    public bool ChangeKeyInDict<TKey, TValue>(
        IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
    {
        if (!dict.Remove(oldKey, out var value))
            return false;

        dict[newKey] = value;
        return true;
    }

    /// <summary>
    /// Cache lookup only: returns null when updateMeshes has not yet built this slot's mesh.
    /// </summary>
    protected MeshData getMesh(ItemSlot slot)
    {
        string cachekey = getMeshCacheKey(slot);
        MeshCache.TryGetValue(cachekey, out MeshData meshData);
        return meshData;
    }

    /// <summary>
    /// Returns the furnace body mesh for the current five materials and generates it through the
    /// block's GenMesh on a cache miss. One ObjectCacheUtil dictionary serves all furnaces, keyed
    /// by the materials joined with "-", such as material1-material2-material3-material4-material5.
    /// It returns null if the block at Pos is not a BlockStationArclightFurnaceRM.
    /// </summary>
    private MeshData getMesh(ITesselatorAPI tesselator)
    {
        var meshes = ObjectCacheUtil.GetOrCreate(
            Api,
            "blockArclightFurnaceBlockMeshes",
            () => new Dictionary<string, MeshData>());

        MeshData blockMesh = null;
        var furnaceBlock = Api.World.BlockAccessor.GetBlock(Pos) as BlockStationArclightFurnaceRM;
        if (furnaceBlock == null) return null;

        string key = swappablematerial1 + "-" + swappablematerial2 + "-" + swappablematerial3 + "-" +
                     swappablematerial4 + "-" + swappablematerial5;
        if (meshes.TryGetValue(key, out blockMesh))
        {
            return blockMesh;
        }

        return meshes[key] = furnaceBlock.GenMesh(Api as ICoreClientAPI, swappablematerial1, swappablematerial2,
            swappablematerial3, swappablematerial4, swappablematerial5, null, tesselator);
    }

    protected virtual string getMeshCacheKey(ItemSlot slot)
    {
        // The slot must hold a stack; callers pass only filled slots.
        var collectible = slot.Itemstack.Collectible;
        var meshSource = collectible?.GetCollectibleInterface<IContainedMeshSource>();
        // Uses the collectible's own key when it implements IContainedMeshSource, otherwise its
        // code, so plain items with the same code share one mesh.
        if (meshSource != null)
        {
            return meshSource.GetMeshCacheKey(slot);
        }

        return collectible.Code.ToString();
    }

    /// <summary>
    /// Builds a slot's display mesh on a cache miss. It tries a mesh source's GenMesh first, then a
    /// clone of the default block mesh for blocks, or a tesselation of the item with this entity as
    /// texture source. It then applies the collectible's transform, lays flat items down, and
    /// caches the result.
    /// </summary>
    protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        MeshData meshData = getMesh(slot);
        if (meshData != null) return meshData;

        var stack = slot.Itemstack;
        var meshSource = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
        if (meshSource != null)
        {
            meshData = meshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
        }

        if (meshData == null)
        {
            var clientApi = Api as ICoreClientAPI;
            if (stack.Class == EnumItemClass.Block)
            {
                // The mesh is cloned because the transforms below change it in place, and the
                // default block mesh belongs to the tesselator manager.
                meshData = clientApi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
            }
            else
            {
                // The indexer reads nowTesselatingObj and nowTesselatingShape during
                // TesselateItem, so both are set right before the call.
                nowTesselatingObj = stack.Collectible;
                nowTesselatingShape = null;
                if (stack.Item.Shape?.Base != null)
                {
                    nowTesselatingShape = clientApi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                }

                clientApi.Tesselator.TesselateItem(stack.Item, out meshData, this);
                // Every vertex is put in the BlendNoCull render pass.
                meshData.RenderPassesAndExtraBits.Fill((short)EnumChunkRenderPass.BlendNoCull);
            }
        }

        var attributes = stack.Collectible.Attributes;
        // A transform stored under AttributeTransformCode takes priority. Only when that code is
        // onshelfTransform and the item has none is onDisplayTransform used instead.
        // EnsureDefaultValues fills unset fields before the transform is applied.
        if (attributes != null && attributes[AttributeTransformCode].Exists)
        {
            var transform = stack.Collectible.Attributes?[AttributeTransformCode].AsObject<ModelTransform>(null);
            transform.EnsureDefaultValues();
            meshData.ModelTransform(transform);
        }
        else if (AttributeTransformCode == "onshelfTransform")
        {
            var displayAttributes = stack.Collectible.Attributes;
            if (displayAttributes != null && displayAttributes["onDisplayTransform"].Exists)
            {
                var transform = stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
                transform.EnsureDefaultValues();
                meshData.ModelTransform(transform);
            }
        }

        // Items with no shape, or with voxelized textures, are flat: they are rotated 90 degrees
        // about X around the centre, scaled to 0.33 and lowered by 0.46875 blocks.
        if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            meshData.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), GameMath.PIHALF, 0, 0);
            meshData.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.33f, 0.33f, 0.33f);
            meshData.Translate(0, -0.46875f, 0);
        }

        // Stored in the shared MeshCache, where getMesh(slot) in OnTesselation finds it.
        string cachekey = getMeshCacheKey(slot);
        MeshCache[cachekey] = meshData;

        return meshData;
    }

    /// <summary>
    /// Looks the texture up in the block atlas and inserts it if it is missing. If insertion fails,
    /// it logs a warning naming the block, the item and the path, and returns the atlas's unknown
    /// texture position.
    /// </summary>
    protected TextureAtlasPosition getOrCreateTexPos(AssetLocation texturePath)
    {
        TextureAtlasPosition texpos = capi.BlockTextureAtlas[texturePath];

        if (texpos == null && !capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out _, out texpos))
        {
            capi.World.Logger.Warning(
                "For render in block " + Block.Code + ", item {0} defined texture {1}, no such texture found.",
                nowTesselatingObj.Code, texturePath);
            return capi.BlockTextureAtlas.UnknownTexturePosition;
        }

        return texpos;
    }

    /// <summary>
    /// Builds placement matrices for slots 0 to 3, each rotating the model 45 degrees about Y
    /// around its centre. Items keep full size at height 0.67 + 0.063125 = 0.733125; blocks are
    /// scaled to 0.33 at 0.675 + 0.063125 = 0.738125.
    /// </summary>
    protected virtual float[][] genTransformationMatrices()
    {
        float[][] matrices = new float[4][];
        for (int index = 0; index < 4; index++)
        {
            float x = 0.5f;
            float y = 0.063125f;
            float z = 0.5f;

            Vec3f scale = new Vec3f(1f, 1f, 1f);
            float yOffset = 0.67f;
            int degY = 45;

            // An empty slot has a null class, which is not Block, so it gets the item values.
            if (inventory[index].Itemstack?.Class == EnumItemClass.Block)
            {
                scale = new Vec3f(0.33f, 0.33f, 0.33f);
                yOffset = 0.675f;
                degY = 45;
            }

            // Applied to the model from the last call back to the first: shift its centre to the
            // origin, scale, rotate, then move it to the block centre at the chosen height. The x
            // and z terms add nothing because both are 0.5.
            matrices[index] = new Matrixf()
                .Translate(0.5f, yOffset, 0.5f)
                .Translate(x - 0.5f, y, z - 0.5f)
                .RotateYDeg(degY)
                .Scale(scale.X, scale.Y, scale.Z)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        return matrices;
    }

    /// <summary>
    /// Round-trips the saved inventory subtree through this entity's inventory and writes it back
    /// into the same tree.
    /// </summary>
    public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation,
        Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping,
        EnumAxis? flipAxis)
    {
        var inventoryTree = tree.GetTreeAttribute("inventory");
        inventory.FromTreeAttributes(inventoryTree);

        // The input slot sits at the centre of the opening, so the slots keep their places under
        // any rotation and are written back unchanged.
        inventory.ToTreeAttributes(inventoryTree);
        tree["inventory"] = inventoryTree;
    }

    /// <summary>
    /// Client-side refresh after tree data arrives: rebuilds meshes and marks the entity for
    /// redraw. It does nothing on the server or before Api is set.
    /// </summary>
    protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
    {
        if (worldForResolving.Side == EnumAppSide.Client && Api != null)
        {
            updateMeshes();
            MarkDirty(true);
        }
    }

    /// <summary>
    /// Client only. It skips empty slots and stacks whose collectible has no code, and otherwise
    /// makes sure the slot's mesh is cached.
    /// </summary>
    protected virtual void updateMesh(int index)
    {
        if (Api == null || Api.Side == EnumAppSide.Server) return;

        var stack = Inventory[index].Itemstack;
        if (stack == null || stack.Collectible?.Code == null) return;

        getOrCreateMesh(Inventory[index], index);
    }

    /// <summary>
    /// Caches meshes for every slot, then regenerates tfMatrices, since a slot's item class decides
    /// its matrix.
    /// </summary>
    public virtual void updateMeshes()
    {
        if (Api == null || Api.Side == EnumAppSide.Server) return;
        if (DisplayedItems == 0) return;

        for (int i = 0; i < DisplayedItems; i++)
        {
            updateMesh(i);
        }

        tfMatrices = genTransformationMatrices();
    }

    /// <summary>
    /// Subtracts the rotation from the saved mesh angle: a 90 degree turn lowers it by about 1.5708
    /// radians. The result is written back to the tree.
    /// </summary>
    public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
    {
        MeshAngleRad = tree.GetFloat("meshAngleRad");
        MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
        tree.SetFloat("meshAngleRad", MeshAngleRad);
    }

    /// <summary>
    /// Adds the displayed input item with its matrix, then the furnace body mesh. Returning true
    /// tells the engine to skip the block's default mesh, so the body added here is the one drawn.
    /// </summary>
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        MeshData blockMesh = getMesh(tessThreadTesselator);

        // Only index 0, the input, is drawn. It also needs tfMatrices, which exists once
        // updateMeshes has run on the client.
        for (int i = 0; i < 1; i++)
        {
            ItemSlot slot = Inventory[i];
            if (!slot.Empty && tfMatrices != null)
            {
                mesher.AddMeshData(getMesh(slot), tfMatrices[i]);
            }
        }

        if (blockMesh != null)
        {
            mesher.AddMeshData(blockMesh);
        }

        return true;
    }

    /// <summary>
    /// Works out which essence kind the linked position provides and swaps the body material names
    /// to match.
    /// </summary>
    private void OnGameTick500(float dt)
    {
        if (ConnectedEssenceProviderPos != null)
        {
            // For three block types the kind follows directly: obelisk is neutral, celestial prism
            // is light and devouring void is dark. For a nexus it depends on its lacrima.
            if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X,
                    ConnectedEssenceProviderPos.Y,
                    ConnectedEssenceProviderPos.Z)) is BlockStationObeliskRM)
            {
                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                }
            }

            if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X,
                    ConnectedEssenceProviderPos.Y,
                    ConnectedEssenceProviderPos.Z)) is BlockStationCelestialPrismRM)
            {
                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                {
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                }
            }

            if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X,
                    ConnectedEssenceProviderPos.Y,
                    ConnectedEssenceProviderPos.Z)) is BlockStationDevouringVoidRM)
            {
                if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                {
                    CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
                }
            }

            if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X,
                    ConnectedEssenceProviderPos.Y,
                    ConnectedEssenceProviderPos.Z)) is BlockStationEssenceNexusRM)
            {
                // Block and entity are checked separately, since the block can be a nexus while no
                // nexus entity is found there.
                var tile =
                    Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
                        BlockEntityStationEssenceNexusRM;
                if (tile != null)
                {
                    var invo = tile.inventory[tile.SlotEssenceLacrimaInput];
                    if (!invo.Empty)
                    {
                        var ist = invo.Itemstack;
                        var col = ist.Collectible;
                        var loc = col.Code;
                        var path = loc.Path;

                        // The lacrima's code path is searched for neutral, light and dark in that
                        // order, so a later match overwrites an earlier one. Its stored essence is
                        // copied only when it is above 0.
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

                        if (tile.GetStoredEssenceOnItemLacrima(ist) > 0)
                        {
                            EssenceProviderAvailableEssenceAmount = tile.GetStoredEssenceOnItemLacrima(ist);
                        }
                    }
                    else
                    {
                        // An empty lacrima slot, or a nexus block without its entity, counts as no
                        // provider and zeroes the available essence.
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
        }
        else
        {
            // Without a link the kind becomes none; the available amount is zeroed only when the
            // kind was not already none.
            if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
            {
                CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
                if (EssenceProviderAvailableEssenceAmount > 0)
                {
                    EssenceProviderAvailableEssenceAmount = 0;
                }
            }
        }

        // Each kind maps to a material prefix. The names change only when material1 differs, but
        // MarkDirty(true) runs on every tick in each of these branches. A changed material set
        // produces a new body mesh key in getMesh.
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

    /// <summary>
    /// Steps the infusion state every 500 ms. It clears state when unlinked, waits when the kind is
    /// none, discards progress on a kind change and goes idle with an empty input. Otherwise it
    /// loads a recipe when none is loaded, or counts time while the provider holds enough essence.
    /// </summary>
    private void OnGameTickEssenceProcessing(float dt)
    {
        if (ConnectedEssenceProviderPos == null)
        {
            ResetEssenceAndItemInfo();
            return;
        }

        // With kind none the tick returns without clearing anything, so a loaded recipe survives
        // until a kind returns; the check below discards it only if that kind differs from the
        // previous one.
        if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
        {
            return;
        }

        // A kind change costs one tick: the recipe and progress are cleared, the previous kind is
        // updated, and the next tick loads a recipe for the new kind.
        if (PreviousLinkedEssenceProvider != CurrentLinkedEssenceProvider)
        {
            ResetEssenceAndItemInfo();
            PreviousLinkedEssenceProvider = CurrentLinkedEssenceProvider;
            return;
        }

        // With an empty input, the furnace switches to idle and clears the recipe, once.
        if (Inventory[SlotInput].Empty)
        {
            if (!PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
            {
                PowerStatus = EArclightFurnacePowerStatus.idle.ToString();
                ResetEssenceAndItemInfo();
            }

            return;
        }

        // Recipe lookup runs only while no recipe is loaded, so a running craft keeps its recipe
        // until it finishes or is reset.
        if (!Inventory[SlotInput].Empty && EssenceInfusionTotalTimeToCompleteRecipe == 0)
        {
            var slot = Inventory[SlotInput];
            var stack = slot.Itemstack;
            // Hyphens are removed so the code path can be compared with enum names: stone-granite
            // becomes stonegranite and matches EArclightFurnaceRecipes.stonegranite.
            var path = Regex.Replace(stack.Collectible.Code.Path, "-", "");

            // Every if below is evaluated, so when several match, the last assignment wins; none
            // means no recipe was found.
            var recipein = EArclightFurnaceRecipes.none.ToString();

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
            {
                // For neutral essence, every listed stone kind maps to the same enchanted stone
                // recipe.
                if (path.Equals(EArclightFurnaceRecipes.stoneandesite.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonechalk.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonechert.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stoneconglomerate.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonelimestone.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stoneclaystone.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonegranite.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonesandstone.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stoneshale.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonebasalt.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stoneperidotite.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonephyllite.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stoneslate.ToString()) ||
                    path.Equals(EArclightFurnaceRecipes.stonebauxite.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.enchantedstone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essenceashtier1neutral.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString()) ||
                    path.Equals("torchbasicextinctup"))
                {
                    recipein = EArclightFurnaceRecipes.manatorchneutrallitup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier1neutralnone.ToString();
                }

                if (path.Contains("magicstationancient") && path.Contains("inert"))
                {
                    recipein = EArclightFurnaceRecipes.artifactcorenormal.ToString();
                }

                if (path.Equals("beeswax") || path.Equals("fatrendered"))
                {
                    recipein = EArclightFurnaceRecipes.magictallowwax.ToString();
                }

                // enchantedstone is both a result of the stone recipes above and a catalyst here,
                // so neutral essence can take stone to enchanted stone and then to xegonite.
                if (path.Equals(EArclightFurnaceRecipes.enchantedstone.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.xegonite.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essencecoreneutral.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier2neutralnone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.toolessencelacrimaneutral.ToString();
                }

                // Each eldrathium armor entry maps to a recipe with the same name as its input, so
                // these recipes are keyed by the catalyst's own name.
                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier1eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier1eldrathiumrunspeed.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier1eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier1eldrathiumrunspeed.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier1eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier1eldrathiumrunspeed.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.manatorchneutrallanternup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier3neutralnone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.attunementcorebasicevocation.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.attunementcorebasicevocation.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorarmtier2eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorarmtier2eldrathiumrunspeed.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armorwaisttier2eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armorwaisttier2eldrathiumrunspeed.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummaxmana.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiummaxmana.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummanaregen.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiummanaregen.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiummanacost.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiummanacost.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumcasttime.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiumcasttime.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumduration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiumduration.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumdamage.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiumdamage.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumstats.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiumstats.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.armornecktier2eldrathiumrunspeed.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.armornecktier2eldrathiumrunspeed.ToString();
                }
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
            {
                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier1lightnone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.enchantedstone.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.astralith.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essenceashtier1light.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString()) ||
                    path.Equals("torchbasicextinctup"))
                {
                    recipein = EArclightFurnaceRecipes.manatorchlightlitup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essencecorelight.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier2lightnone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.toolessencelacrimalight.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.manatorchlightlanternup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier3lightnone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.attunementcorebasicalteration.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.attunementcorebasicalteration.ToString();
                }

                // This catalyst is matched by a literal string; light and dark each map it to
                // their own conjuration core recipe.
                if (path.Equals("attunementcorebasicconjuration"))
                {
                    recipein = EArclightFurnaceRecipes.attunementcorebasicconjurationlight.ToString();
                }
            }

            if (CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
            {
                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier1.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier1darknone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.enchantedstone.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.netherite.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.rusticcompound.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essenceashtier1dark.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.torchbasiclitup.ToString()) ||
                    path.Equals("torchbasicextinctup"))
                {
                    recipein = EArclightFurnaceRecipes.manatorchdarklitup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.riftcharge.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.essencecoredark.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier2.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier2darknone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.essencelacrimainert.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.toolessencelacrimadark.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.manatorchinertlanternup.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.manatorchdarklanternup.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.runicscrolltier3.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.spellcipheremptytier3darknone.ToString();
                }

                if (path.Equals(EArclightFurnaceRecipes.attunementcorebasicincantation.ToString()))
                {
                    recipein = EArclightFurnaceRecipes.attunementcorebasicincantation.ToString();
                }

                if (path.Equals("attunementcorebasicconjuration"))
                {
                    recipein = EArclightFurnaceRecipes.attunementcorebasicconjurationdark.ToString();
                }
            }


            // Nothing matched for this kind, so no recipe loads and the next tick tries again.
            if (recipein.Equals(EArclightFurnaceRecipes.none.ToString()))
            {
                return;
            }

            var path2 = Regex.Replace(recipein, "-", "");
            // The dictionary is keyed by recipe name. A missing entry is logged, and the catalyst
            // waits.
            if (!DravoLor.ArclightFurnaceRecipes.TryGetValue(path2, out var rec))
            {
                RMReferences.Logger("No recipe found for '" + path2 + "'");
                return;
            }

            // RunArclightFurnaceStartItemBlockCreationProcess indexes the same dictionary with the
            // recipe's Id, so each recipe's Id must also be one of its keys.
            var randomSort = rec.Id;
            RunArclightFurnaceStartItemBlockCreationProcess(randomSort);

            updateMeshes();
            return;
        }

        // From here on a recipe is loaded. The result is resolved as an item or block only to
        // check output space for EssenceInfusionOutputAmount.
        var location = new AssetLocation(EssenceInfusionOutputItemId);
        var item = Api.World.GetItem(location);
        var block = Api.World.GetBlock(location);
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
            RMReferences.Logger("Could not resolve item or block for: " + location);
            return;
        }

        // When no slot can hold the whole output, the furnace goes idle and its elapsed time
        // returns to 0, so progress restarts once space frees up.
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

        // Reads the stored essence of whichever provider entity stands at the link; only one of
        // these casts can succeed.
        var tileObelisk = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationObeliskRM;
        if (tileObelisk != null)
        {
            EssenceProviderAvailableEssenceAmount = tileObelisk.StoredEssenceCurrent;
        }

        var tilePrism = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationCelestialPrismRM;
        if (tilePrism != null)
        {
            EssenceProviderAvailableEssenceAmount = tilePrism.StoredEssenceCurrent;
        }

        var tileVoid = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationDevouringVoidRM;
        if (tileVoid != null)
        {
            EssenceProviderAvailableEssenceAmount = tileVoid.StoredEssenceCurrent;
        }

        var tileNexus = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationEssenceNexusRM;
        if (tileNexus != null)
        {
            EssenceProviderAvailableEssenceAmount = tileNexus.StoredEssenceCurrent;
        }

        // Time advances only while the stored amount covers the full cost: a cost of 50 with 49
        // stored stalls without losing progress. The consume call then checks whether the recipe
        // time has been reached.
        if (EssenceProviderAvailableEssenceAmount >= EssenceInfusionRequiredEssenceAmount)
        {
            EssenceProcessingTimeCurrent += dt;
            MarkDirty(true);
            ConsumeEssenceAndItemInputToProcessOutput(dt, false, EssenceInfusionOutputAmount,
                EssenceInfusionTotalTimeToCompleteRecipe, false);
        }
    }

    /// <summary>
    /// Clears structure highlights once the local player stops sneaking or nothing is highlighted.
    /// </summary>
    private void OnGameTickHighlights(float dt)
    {
        if (Api.World.Side.IsClient())
        {
            var player = capi.World.Player;

            var isplayersneaking = player.WorldData.EntityControls.ShiftKey;
            if (!isplayersneaking || msHighlighted == null)
            {
                msHighlighted?.ClearHighlights(Api.World, player);
                return;
            }
        }
    }

    /// <summary>
    /// Sends the message key through RMHelpers only on the client; on the server nothing is sent.
    /// </summary>
    private void SendPlayerMessage(Entity entityIn, string messageIn)
    {
        if (entityIn.World.Side.IsClient())
        {
            RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
        }
    }

    /// <summary>
    /// Clears the loaded recipe, progress, cost and output, sets the output amount back to 1 and
    /// the status to idle. It acts only while a recipe is loaded (time above 0), so calls with
    /// nothing loaded do not mark the entity dirty.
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
            if (!PowerStatus.Equals(EArclightFurnacePowerStatus.idle.ToString()))
            {
                PowerStatus = EArclightFurnacePowerStatus.idle.ToString();
            }

            MarkDirty(true);
        }
    }

    /// <summary>
    /// Copies time, essence kind and amount, output id and output amount from the recipe keyed by
    /// recipeIn, and switches the status to essenceinfusion. The dictionary indexer throws when
    /// recipeIn is not a key.
    /// </summary>
    public void RunArclightFurnaceStartItemBlockCreationProcess(string recipeIn)
    {
        var recipe = DravoLor.ArclightFurnaceRecipes[recipeIn];
        EssenceInfusionTotalTimeToCompleteRecipe = recipe.EssenceInfusionTotalTimeToCompleteRecipe;
        EssenceInfusionRequiredEssenceType = recipe.EssenceInfusionRequiredEssenceType;
        EssenceInfusionRequiredEssenceAmount = recipe.EssenceInfusionRequiredEssenceAmount;
        EssenceInfusionOutputItemId = recipe.EssenceInfusionOutputItemId;
        EssenceInfusionOutputAmount = recipe.EssenceInfusionOutputAmount;
        if (!PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
        {
            PowerStatus = EArclightFurnacePowerStatus.essenceinfusion.ToString();
        }

        MarkDirty(true);
    }

    /// <summary>
    /// Finishes one craft on the server once the floored time reaches the recipe time. It puts
    /// amountIn of the result into the output slots, takes one catalyst, may add a primordial
    /// fragment, subtracts the cost from the provider and clears the recipe so the next item loads
    /// afresh.
    /// </summary>
    private void ConsumeEssenceAndItemInputToProcessOutput(float dt, bool cantstackIn, int amountIn,
        float essencecostIn, bool isblockIn)
    {
        // Clients only accumulate the displayed time; completion and item movement happen on the
        // server.
        if (Api.World.Side.IsClient())
        {
            return;
        }

        // Flooring means a 10 second recipe completes on the first tick where the elapsed time is
        // at least 10.0, for example after twenty half-second ticks.
        int currentTimeReady = (int)Math.Floor(EssenceProcessingTimeCurrent);
        if (EssenceInfusionOutputItemId == null)
        {
            return;
        }

        // Not finished yet: the entity is only marked dirty so clients see the progress.
        if (EssenceInfusionTotalTimeToCompleteRecipe > currentTimeReady)
        {
            MarkDirty(true);
            return;
        }

        var inputSlot = Inventory[SlotInput];
        var inputSlotStack = inputSlot.Itemstack;
        // There is nothing to craft without an output id or a catalyst, so the method stops.
        if (inputSlotStack == null || inputSlotStack.StackSize <= 0)
        {
            return;
        }

        var path = inputSlotStack.Collectible?.Code?.Path;
        // Prefixes of the eldrathium armor codes. An input matching any of them carries its
        // soulbound data onto the output.
        string[] armortiers = new[]
        {
            "armorarm-tier1-eldrathium-", "armorarm-tier2-eldrathium-",
            "armorarm-tier3-eldrathium-", "armorwaist-tier1-eldrathium-",
            "armorwaist-tier2-eldrathium-", "armorwaist-tier3-eldrathium-", "armorneck-tier1-eldrathium-",
            "armorneck-tier2-eldrathium-", "armorneck-tier3-eldrathium-"
        };

        bool isSoulbound = false;
        string soulboundPlayerUID = null;
        bool isArmorPart = path != null && armortiers.Any(p => path.Contains(p));
        if (isArmorPart)
        {
            // Soulbinding carries over only when both keys exist. The flag and player id are then
            // copied onto output stacks created in empty slots.
            if (inputSlotStack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) &&
                inputSlotStack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
            {
                isSoulbound = inputSlotStack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false);
                soulboundPlayerUID = inputSlotStack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly, null);
            }
        }

        // The stack holds amountIn items, but below only its collectible is used.
        var outputLocation = new AssetLocation(EssenceInfusionOutputItemId);
        var outputItem = Api.World.GetItem(outputLocation);
        var outputBlock = Api.World.GetBlock(outputLocation);
        ItemStack outputStack = null;

        if (outputItem != null)
        {
            outputStack = new ItemStack(outputItem, amountIn);
        }
        else if (outputBlock != null)
        {
            outputStack = new ItemStack(outputBlock, amountIn);
        }
        else
        {
            RMReferences.Logger("Could not resolve item or block for output ID: " + outputLocation);
            return;
        }

        // Output space is checked again here, since the slots may have filled after the tick's own
        // check. On failure the finished time is lost and the craft restarts.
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

        int outputTotalAmount = amountIn;

        // Fill all valid output slots
        foreach (var slotId in UsableOutputSlots)
        {
            ItemSlot outSlot = Inventory[slotId];

            if (!outSlot.Empty && outSlot.Itemstack.Collectible == outputStack.Collectible)
            {
                int space = outputStack.Collectible.MaxStackSize - outSlot.Itemstack.StackSize;
                if (space > 0)
                {
                    int moveAmount = Math.Min(outputTotalAmount, space);
                    outSlot.Itemstack.StackSize += moveAmount;
                    outputTotalAmount -= moveAmount;
                    outSlot.MarkDirty();
                }
            }
            else if (outSlot.Empty)
            {
                int moveAmount = Math.Min(outputTotalAmount, outputStack.Collectible.MaxStackSize);
                if (moveAmount > 0)
                {
                    outSlot.Itemstack = new ItemStack(outputStack.Collectible, moveAmount);
                    if (isSoulbound && soulboundPlayerUID != null)
                    {
                        outSlot.Itemstack.Attributes.SetBool(AttributeIsSoulboundTextOnly, isSoulbound);
                        outSlot.Itemstack.Attributes.SetString(AttributeSoulboundPlayerIDTextOnly, soulboundPlayerUID);
                    }

                    outputTotalAmount -= moveAmount;
                    outSlot.MarkDirty();
                }
            }

            if (outputTotalAmount <= 0)
                break;
        }

        // One catalyst is used per craft, whatever the output amount. After the reset below, the
        // rest of the stack starts a new recipe on a later tick.
        inputSlot.TakeOut(1);
        inputSlot.MarkDirty();

        // Primordial Fragment logic
        bool fragmentCreated = Api.World.Rand.NextDouble() <= 0.2;
        if (fragmentCreated)
        {
            Item fragment = Api.World.GetItem(new AssetLocation("dravolor:primordialfragment"));
            if (fragment == null)
            {
                RMReferences.Logger("Primordial fragment item not found.");
                return;
            }

            // The fragment goes into the first output slot that has room in a fragment stack or is
            // empty. When none has room, this is only logged and the fragment is not kept.
            bool added = false;
            foreach (var slotId in UsableOutputSlots)
            {
                if (slotId == SlotInput) continue;

                ItemSlot outSlot = Inventory[slotId];
                if (!outSlot.Empty && outSlot.Itemstack.Item == fragment)
                {
                    int space = fragment.MaxStackSize - outSlot.Itemstack.StackSize;
                    if (space > 0)
                    {
                        outSlot.Itemstack.StackSize += 1;
                        outSlot.MarkDirty();
                        added = true;
                        break;
                    }
                }
                else if (outSlot.Empty)
                {
                    outSlot.Itemstack = new ItemStack(fragment, 1);
                    outSlot.MarkDirty();
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                RMReferences.Logger("Fragment would be dropped, but no space left.");
            }
        }

        // Essence cost consumption
        var tileObelisk = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationObeliskRM;
        // The cost is subtracted from the provider entity at the link, and that entity is marked
        // dirty. For a nexus, the amount is taken from its lacrima instead.
        if (tileObelisk != null)
        {
            tileObelisk.StoredEssenceCurrent -= EssenceInfusionRequiredEssenceAmount;
            tileObelisk.MarkDirty(true);
        }

        var tilePrism = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationCelestialPrismRM;
        if (tilePrism != null)
        {
            tilePrism.StoredEssenceCurrent -= EssenceInfusionRequiredEssenceAmount;
            tilePrism.MarkDirty(true);
        }

        var tileVoid = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationDevouringVoidRM;
        if (tileVoid != null)
        {
            tileVoid.StoredEssenceCurrent -= EssenceInfusionRequiredEssenceAmount;
            tileVoid.MarkDirty(true);
        }

        var tileNexus = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as
            BlockEntityStationEssenceNexusRM;
        if (tileNexus != null)
        {
            // The provider type is worked out from the lacrima's own path (pat).
            var invo = tileNexus.inventory[tileNexus.SlotEssenceLacrimaInput];
            if (!invo.Empty)
            {
                var ist = invo.Itemstack;
                var col = ist.Collectible;
                var loc = col.Code;
                var pat = loc.Path;

                if (pat.Contains(ELinkedEssenceProvider.neutral.ToString()))
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
                    }
                }

                if (pat.Contains(ELinkedEssenceProvider.light.ToString()))
                {
                    if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                    {
                        CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
                    }
                }

                if (pat.Contains(ELinkedEssenceProvider.dark.ToString()))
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

            // Passes the cost to the nexus, which updates the essence stored on its lacrima.
            tileNexus.UpdateStoredEssenceOnItemLacrima(EssenceInfusionRequiredEssenceAmount);
            tileNexus.MarkDirty(true);
        }

        // Clears the time and then the whole recipe, so the next tick looks up a recipe for the
        // next catalyst.
        EssenceProcessingTimeCurrent = 0;
        ResetEssenceAndItemInfo();
        MarkDirty(true);
    }

    /// <summary>
    /// Returns true when some output slot can take the whole amount by itself: a slot with the same
    /// collectible and at least that much space, or an empty slot whose max stack size is at least
    /// the amount. Splitting across slots is not considered: amount 4, with slot 11 at 62 of 64 and
    /// the rest full of other items, gives false.
    /// </summary>
    private bool CanOutputItem(CollectibleObject targetCollectible, int amount)
    {
        foreach (int slotId in UsableOutputSlots)
        {
            ItemSlot slot = Inventory[slotId];

            if (!slot.Empty && slot.Itemstack.Collectible == targetCollectible)
            {
                int space = targetCollectible.MaxStackSize - slot.Itemstack.StackSize;
                if (space >= amount)
                    return true;
            }
            else if (slot.Empty)
            {
                if (targetCollectible.MaxStackSize >= amount)
                    return true;
            }
        }

        return false;
    }
}
