/*
 * Runs a block entity that, while its spot gets little time-of-day sunlight, picks a nearby living
 * non-player creature, holds it in place and drains its health into stored essence. A one-second
 * tick first re-reads the structure around the block: rune rings at and below it, and four corner
 * stones above it. These fill CurrentUpgradeRunes, CurrentUpgradeCap and
 * MultiblockStructureComplete. The same tick switches IsGeneratingEssence and picks or drops the
 * creature id in DarkNexusSacrifice, and a quarter-second tick damages that creature at a rate and
 * yield set by the cap tier. Other server ticks move essence between the station and the vial in
 * slot 1, spend essence to advance nearby rust crystals, and put a sickness effect on players in
 * range. State reaches clients through MarkDirty and the tree attributes, where the dialog,
 * tooltip and missing-block highlights read it.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.client.dialog.stations;
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entity.familiar;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.slot.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Stored essence counters, BlockAccess, the sickness ranges, capi, invDialog and
    /// translocatingSound are inherited from BEMSEssenceProviderRM or its ancestors and are used
    /// throughout the ticks below.
    /// </summary>
    public class BlockEntityStationDevouringVoidRM : BEMSEssenceProviderRM
    {
        public static string NAME { get; } = "BlockEntityStationDevouringVoidRM";

        private GuiDialogStationDevouringVoidRM clientDialog;
        public MagicalTraitsRM MagicalTraitRM;
        private MagicStationDevouringVoidRendererRM renderer;

        /// <summary>
        /// Counts one-second generation ticks rather than seconds: OnGameTickGenerateEssence adds 1
        /// per call and compares the count against a threshold measured in ticks.
        /// </summary>
        private float oneSecAccum;
        /// <summary>
        /// Accumulates real seconds, the dt of the 250 ms drain tick, and DevouringSacrifice resets
        /// it whenever a drain interval has elapsed.
        /// </summary>
        private float oneSecAccum1;

        /// <summary>
        /// When true the lacrima tick fills the vial from the station; when false it empties the
        /// vial into the station.
        /// </summary>
        public bool IsInLacrimaStorageMode { get; set; }
        /// <summary>
        /// Entity id of the creature being drained; 0 means no target, and every path that releases
        /// a creature writes 0 back here.
        /// </summary>
        public long DarkNexusSacrifice { get; set; }
        /// <summary>
        /// Set on the server when either 3x3 ring at or one below the block holds at least eight
        /// magic runes; it widens the sickness range and adds one to EssenceGenerationModifier.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }
        /// <summary>
        /// Tier 0 to 4 read from the four corner stones: 1 basic, 2 advanced, 3 mastercraft, 4
        /// bloodstone. Higher tiers shorten the drain interval and choose a larger per-drain
        /// essence amount.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }
        /// <summary>
        /// Not saved in the tree; it is recomputed on both sides every second, and the client reads
        /// it to decide whether a sneak-click shows missing blocks.
        /// </summary>
        public bool MultiblockStructureComplete { get; set; }
        public bool IsGeneratingEssence { get; set; }

        /// <summary>
        /// Offsets of the four corner stones, two blocks out diagonally and one block up;
        /// GetMissingDevouringVoidBlocks and RunNexusUpgradeCheckCap test the same four spots.
        /// </summary>
        private static readonly List<Vec3i> UpgradeRunestones = new List<Vec3i>
        {
            new Vec3i(-2, 1, -2),
            new Vec3i(2, 1, 2),
            new Vec3i(-2, 1, 2),
            new Vec3i(2, 1, -2),
        };

        public override string InventoryClassName
        {
            get { return "StationDevouringVoidContents"; }
        }
        public virtual string DialogTitle
        {
            get
            {
                return Lang.Get("DevouringVoid");
            }
        }

        /// <summary>
        /// Prefix of the inventory id; Initialize appends the block coordinates so each placed
        /// station gets its own id.
        /// </summary>
        protected string DevouringVoidInventoryIDTextOnly { get; } = "devouringvoidinventoryid";
        /// <summary>
        /// Slot 0 is a plain output slot and slot 1 holds the essence vial that
        /// OnTickLacrimaTransfer fills or empties; the constructor's slot factory maps these ids to
        /// slot types.
        /// </summary>
        public int SlotFuel = 0;
        public int SlotLacrima = 1;
        /// <summary>
        /// Essence moved per one-second lacrima tick, before it is further limited by vial space,
        /// station space and available essence.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }

        /// <summary>
        /// Highlight slot id shared by HighlightMissingDevouringVoidBlocks and
        /// ClearDevouringVoidHighlights, so clearing with an empty list replaces exactly the
        /// highlights this station set.
        /// </summary>
        private const int DEVOURINGVOID_HIGHLIGHT_SLOT = 9416;

        /// <summary>
        /// Essence added per drain, chosen by cap tier in DevouringSacrifice; the values are read
        /// from the mod config once, in the constructor of each instance.
        /// </summary>
        public int EssenceGenerateAmountDarkTickNoTier { get; set; }
        public int EssenceGenerateAmountDarkTickTier1 { get; set; }
        public int EssenceGenerateAmountDarkTickTier2 { get; set; }
        public int EssenceGenerateAmountDarkTickTier3 { get; set; }
        public int EssenceGenerateAmountDarkTickTier4 { get; set; }
        /// <summary>
        /// Health removed from the held creature on each drain.
        /// </summary>
        public float EssenceGenerateHPDarkTick = 1f;
        /// <summary>
        /// Number of one-second ticks, not seconds, that must be exceeded before the target search
        /// or target check runs.
        /// </summary>
        public int EssenceGenerateTimeDarkTick = 5;
        /// <summary>
        /// Horizontal and vertical radius, in blocks, of the entity searches around the block
        /// centre.
        /// </summary>
        public float EssenceGenerateDistanceDarkTick = 4.5f;

        /// <summary>
        /// Essence charged when a crystal's dark ticker has reached its maximum; Initialize sets
        /// the small and large costs.
        /// </summary>
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        public int EssenceCostForRustCrystalTickForMedium { get; set; }
        public int EssenceCostForRustCrystalTickForLarge { get; set; }

        public Entity[] SacrificeEntityArray = Array.Empty<Entity>();
        public Entity[] TotalSacrificeEntityArray = Array.Empty<Entity>();
        public Entity[] RemainingSacrificeEntityArray = Array.Empty<Entity>();
        /// <summary>
        /// Drive the client-side auto-clear of missing-block highlights: Interact starts the timer
        /// and OnGameTickHighlights counts it up once per second.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        public int TimerForHighlightReset { get; set; }

        protected Dictionary<long, int> pullTicks = new Dictionary<long, int>();

        /// <summary>
        /// Reused as ref arguments of RayTraceForSelection in hasDirectContact; both are nulled
        /// before each trace so a hit from an earlier ray is never read.
        /// </summary>
        protected BlockSelection blockSel = new BlockSelection();
        protected EntitySelection entitySel = new EntitySelection();
        protected Vec3d rayTraceFrom = new Vec3d();
        protected Vec3d rayTraceTo = new Vec3d();
        /// <summary>
        /// Scratch vector for the block centre in hasDirectContact, reused instead of allocating on
        /// every call.
        /// </summary>
        protected readonly Vec3d tmpPos = new Vec3d();
        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        /// <summary>
        /// Null when the block has no animatable behavior, which Initialize checks before starting
        /// the animator.
        /// </summary>
        private BlockEntityAnimationUtil animUtil
        {
            get
            {
                return GetBehavior<BEBehaviorAnimatable>()?.animUtil;
            }
        }

        /// <summary>
        /// Reads the per-tier essence amounts from the config, builds the two-slot inventory and
        /// wires its open, close and modify events; position and inventory id are only set later in
        /// Initialize, so the inventory must not be used before that.
        /// </summary>
        public BlockEntityStationDevouringVoidRM() : base()
        {
            MaxSlots = 2;
            LacrimaTransferAmount = 100;
            EssenceGenerateAmountDarkTickNoTier = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES;
            EssenceGenerateAmountDarkTickTier1 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES;
            EssenceGenerateAmountDarkTickTier2 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES;
            EssenceGenerateAmountDarkTickTier3 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES;
            EssenceGenerateAmountDarkTickTier4 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES;

            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;

            MagicalTraitRM = new MagicalTraitsRM("none");

            // Slot factory: id 0 gets an output slot, id 1 the vial slot, and any other id an
            // output slot.
            inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
            {
                if (id == SlotFuel) { return new ItemSlotOutput(self); }
                if (id == SlotLacrima) { return new ItemSlotEssenceGeneratorLacrimaDark(self); }
                return new ItemSlotOutput(self);
            });
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
            
        }

        /// <summary>
        /// Finishes setup once the world is known: binds the inventory to this position, sets the
        /// crystal costs and registers the tick listeners. Shared ticks run on both sides, the vial
        /// and sickness ticks on the server only, and the highlight tick, animator, sound and
        /// renderer on the client only.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            capi = api as ICoreClientAPI;

            inventory.Pos = Pos;
            // The id embeds the coordinates, so a station at 10, 64, -3 gets the id prefix
            // followed by -10/64/-3.
            inventory.LateInitialize(DevouringVoidInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);

            EssenceCostForRustCrystalTickForSmall = 50;
            EssenceCostForRustCrystalTickForLarge = 500;

            // Drain every 250 ms and generation every 1 s run on both sides; the drain tick
            // returns at once on the client, while the generation tick still refreshes the
            // multiblock flag and admin essence there.
            RegisterGameTickListener(DevouringSacrifice, 250, 0);
            RegisterGameTickListener(OnGameTickGenerateEssence, 1000, 0);
            // Crystal feeding runs every 10 s, with its first call delayed by 150 ms.
            RegisterGameTickListener(OnGameTickAccumulateRustCrystalTicks, 10000, 150);

            if (api.World.Side.IsServer())
            {
                RegisterGameTickListener(OnTickLacrimaTransfer, 1000, 0);
                // Sickness runs every 500 ms, starting after 1 s.
                RegisterGameTickListener(OnTickDebuffRustSickness, 500, 1000);
            }

            if (api.World.Side.IsClient())
            {
                // One-second counter that clears missing-block highlights after the timer started
                // by Interact runs out.
                RegisterGameTickListener(OnGameTickHighlights, 1000, 0);
            }

            if (api.World.Side == EnumAppSide.Client)
            {
                if (animUtil != null)
                {
                    // Rotates the animation around Y to match the rotation of the block's shape.
                    var RotYaw = base.Block.Shape.rotateY;
                    animUtil?.InitializeAnimator("devouringvoid", null, null, new Vec3f(0, RotYaw, 0));
                }

                // Looping sound placed at the block with a two-block range; it is not disposed
                // when playback ends, so the same instance can be started again.
                translocatingSound = (api as ICoreClientAPI).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = 0.5f,
                    Range = 2,
                });
            }

            if (api is ICoreClientAPI)
            {
                // Registered at the AfterBlit stage; DisposeRenderer unregisters it from that same
                // stage when the block is removed, broken or unloaded.
                renderer = new MagicStationDevouringVoidRendererRM(api as ICoreClientAPI, Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "magicstationdevouringvoidrenderer");
            }
        }

        /// <summary>
        /// Builds the hover text: players without magic unlocked get one line, others get a
        /// rotating hint, the essence level and upgrade hints that depend on the synced cap and
        /// rune flags.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // A missing unlock attribute and an attribute set to false are treated the same way.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {
                base.GetBlockInfo(forPlayer, dsc);

                if (Block != null)
                {
                    string[] infos = {
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1")
                        , Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2")
                        , Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3") };
                    // Picks one of three hint lines by whole seconds elapsed, so the text cycles
                    // every second; at 7400 ms the index is 7 % 3 = 1, the second line.
                    dsc.AppendLine(infos[((int)(Api.World.ElapsedMilliseconds / 1000f)) % 3]);

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", StoredEssenceCurrent, StoredEssenceMax));
                    dsc.AppendLine("================================");
                
                    // These cap lines rely on the value synced from the server, since
                    // RunNexusUpgradeCheckCap changes the cap only server-side.
                    if (Api.World.Side.IsClient() && CurrentUpgradeCap == 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));
                        dsc.AppendLine("================================");
                    }

                    if (Api.World.Side.IsClient() && CurrentUpgradeCap >= 4)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage5"));
                        dsc.AppendLine("================================");
                    }
                    else if (Api.World.Side.IsClient() && CurrentUpgradeCap > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));
                        dsc.AppendLine("================================");
                    }

                    // Shown while neither rune ring counts eight runes.
                    if (!CurrentUpgradeRunes)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-surroundwithmagicrunes"));
                        dsc.AppendLine("================================");
                    }

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-disappearsifbroken"));
                    dsc.AppendLine("================================");
                }
            }
        }

        /// <summary>
        /// Restores inventory and flags from the saved or synced tree, then on the client redraws
        /// and refreshes an open dialog so it follows server updates.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // On the first load Api is still null, so resolving the loaded stacks against the
            // world is skipped in that case.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }

            IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            DarkNexusSacrifice = tree.GetLong("sacrifice", 0);
            CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm", 0);

            IsGeneratingEssence = tree.GetBool("blockentity-devouringvoid-isgeneratingessence_rm", false);

            if (Api?.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
                if (clientDialog != null)
                {
                    SetDialogValues(clientDialog.Attributes);
                };
            }
        }
        /// <summary>
        /// Writes the inventory as its own subtree plus the mode, rune, cap and generating flags
        /// under the same keys FromTreeAttributes reads.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;

            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", IsInLacrimaStorageMode);
            tree.SetLong("sacrifice", DarkNexusSacrifice);
            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", CurrentUpgradeCap);

            tree.SetBool("blockentity-devouringvoid-isgeneratingessence_rm", IsGeneratingEssence);
        }
        private void OnInvOpened(IPlayer player)
        {}

        /// <summary>
        /// Marks the chunk modified so slot changes made through the dialog are saved with it.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        /// <summary>
        /// Re-reads the block at Pos so Block reflects what stands there now, refreshes an open
        /// dialog, then flags the chunk for saving.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            if (Api is ICoreClientAPI && clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            };

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        public int getInventoryStackLimit()
        {
            return 64;
        }
        /// <summary>
        /// Opens the station dialog on right-click after checking the player's magic unlock; wand
        /// and staff tools and the client-side sneak toggle return false so the click is not
        /// consumed here.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            // Holding any of these four tool types returns false, so the station neither opens nor
            // handles the click.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                return false;
            }

            // On the client, sneak-clicking an incomplete frame toggles the missing-block
            // highlight instead of opening the dialog: a second sneak-click clears what the first
            // one showed.
            if (Api.World.Side.IsClient() && byPlayer.Entity.Controls.Sneak && !MultiblockStructureComplete)
            {
                if (CanSeeMissingBlocks == true)
                {
                    ClearDevouringVoidHighlights(byPlayer);
                    CanSeeMissingBlocks = false;
                }
                else
                {
                    Interact(byPlayer, true);
                    CanSeeMissingBlocks = true;
                }

                return false;
            }

            // Empty hand or any item that is not a staff opens the dialog on the client; both
            // sides return true so the interaction counts as handled.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, delegate {
                        // The dialog starts with a tree that SetDialogValues fills with the
                        // current stored essence.
                        clientDialog = new GuiDialogStationDevouringVoidRM(DialogTitle, this, Inventory, Pos, SetDialogValues(new SyncedTreeAttribute()), Api as ICoreClientAPI);
                        return clientDialog;
                    });
                }
                return true;

            }
            else if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, delegate {
                        clientDialog = new GuiDialogStationDevouringVoidRM(DialogTitle, this, Inventory, Pos, SetDialogValues(new SyncedTreeAttribute()), Api as ICoreClientAPI);
                        return clientDialog;
                    });
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies only the stored essence into the dialog tree; the same method refreshes an open
        /// dialog from FromTreeAttributes and OnSlotModified.
        /// </summary>
        private SyncedTreeAttribute SetDialogValues(SyncedTreeAttribute dialogTree)
        {
            dialogTree.SetInt(StoredEssenceCurrentTextOnly, StoredEssenceCurrent);
            return dialogTree;
        }

        /// <summary>
        /// Removal and breaking both dispose the renderer and dialog before the base handling runs.
        /// </summary>
        public override void OnBlockRemoved()
        {
            DisposeRenderer();
            DisposeDialog();
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            DisposeRenderer();
            DisposeDialog();
            base.OnBlockBroken();
        }

        /// <summary>
        /// Unloading disposes only the renderer.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            DisposeRenderer();
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// Handles the stove's close-GUI packet id: closes this inventory for the local player and
        /// disposes the open inventory dialog.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {

            if (packetid == (int)EnumBlockStovePacket.CloseGUI)
            {
                (Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                if (invDialog != null)
                {
                    invDialog.Dispose();
                    invDialog = null;
                }
            }
        }

        /// <summary>
        /// Checks the corner frame for a player: on any missing or wrong corner it shows an error
        /// with the count and highlights those blocks; with a complete frame it returns true only
        /// for an empty hotbar slot.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            // Restarts the highlight auto-clear on every call, even when nothing ends up
            // highlighted.
            IsTimerForHighlightResetRunning = true;
            TimerForHighlightReset = 0;

            var missingBlocks = GetMissingDevouringVoidBlocks();
            if (missingBlocks.Count > 0)
            {
                int totalMissing = 0;
                // Sums across all categories; four valid runestones of two different tiers give a
                // total of 4.
                foreach (var list in missingBlocks.Values) totalMissing += list.Count;

                if (capi != null)
                {
                    capi.TriggerIngameError(this, "incomplete", Lang.Get("<strong>Incomplete oculus frame, {0} blocks are missing or wrong.</strong>", totalMissing));
                }

                HighlightMissingDevouringVoidBlocks(byPlayer, missingBlocks);
                return false;
            }

            // OnPlayerRightClick ignores this result, so it only matters to other callers.
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Empty)
            {
                return true;
            }
               
            return false;
        }

        /// <summary>
        /// Lists wrong corner positions under the key runestone; an empty dictionary means the
        /// frame is complete, which IsDevouringVoidMultiblockComplete relies on.
        /// </summary>
        private Dictionary<string, List<BlockPos>> GetMissingDevouringVoidBlocks()
        {
            var missingBlocks = new Dictionary<string, List<BlockPos>>();

            bool runestonesValid = true;
            string detectedTier = null;
            bool tierMismatch = false;

            var runestonePositions = new List<BlockPos>();

            foreach (Vec3i rel in UpgradeRunestones)
            {
                BlockPos checkPos = Pos.AddCopy(rel.X, rel.Y, rel.Z);
                runestonePositions.Add(checkPos);

                Block block = Api.World.BlockAccessor.GetBlock(checkPos);

                // A corner that is neither a runestone nor bloodstone, or one whose code path names
                // no known tier, is listed as missing.
                if (!(block is BlockRunestoneRM) && !(block is BlockBloodstoneRM))
                {
                    runestonesValid = false;
                    AddMissingDevouringVoidBlock(missingBlocks, "runestone", checkPos);
                    continue;
                }

                string tier = GetDevouringVoidRunestoneTier(block);
                if (tier == null)
                {
                    runestonesValid = false;
                    AddMissingDevouringVoidBlock(missingBlocks, "runestone", checkPos);
                    continue;
                }

                // The first valid corner fixes the expected tier; any later corner with a
                // different tier sets the mismatch flag.
                if (detectedTier == null)
                {
                    detectedTier = tier;
                }
                else if (!detectedTier.Equals(tier))
                {
                    tierMismatch = true;
                }
            }

            // A mismatch lists all four corners, but only when all four are valid runestones;
            // otherwise only the invalid ones are listed. Basic, basic, advanced, basic gives four
            // entries; basic, basic, advanced and a non-runestone gives one.
            if (runestonesValid && tierMismatch)
            {
                foreach (BlockPos pos in runestonePositions)
                {
                    AddMissingDevouringVoidBlock(missingBlocks, "runestone", pos);
                }
            }

            return missingBlocks;
        }

        /// <summary>
        /// Test order decides ties: a path containing both advanced and basic is read as advanced,
        /// because mastercraft and advanced are tested first.
        /// </summary>
        private string GetDevouringVoidRunestoneTier(Block blockIn)
        {
            if (blockIn?.Code == null) return null;

            if (blockIn.Code.Path.Contains("bloodstone")) return "bloodstone";
            if (blockIn.Code.Path.Contains("mastercraft")) return "mastercraft";
            if (blockIn.Code.Path.Contains("advanced")) return "advanced";
            if (blockIn.Code.Path.Contains("basic")) return "basic";

            return null;
        }

        /// <summary>
        /// Creates the list for a category on first use and skips a position that is already
        /// listed.
        /// </summary>
        private void AddMissingDevouringVoidBlock(Dictionary<string, List<BlockPos>> missingBlocksIn, string blockTypeIn, BlockPos blockPosIn)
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
        /// Sends an empty list in the same highlight slot, which removes this station's highlights
        /// for that player.
        /// </summary>
        private void ClearDevouringVoidHighlights(IPlayer byPlayer)
        {
            if (byPlayer == null) return;

            Api.World.HighlightBlocks(
                byPlayer,
                DEVOURINGVOID_HIGHLIGHT_SLOT,
                new List<BlockPos>(),
                EnumHighlightBlocksMode.Absolute,
                EnumHighlightShape.Arbitrary
            );
        }

        /// <summary>
        /// Positions and colors are parallel lists: entry i of colors tints entry i of positions,
        /// and each block gets the color of its category.
        /// </summary>
        private void HighlightMissingDevouringVoidBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
        {
            var positions = new List<BlockPos>();
            var colors = new List<int>();

            foreach (var kvp in missingBlocksIn)
            {
                int color = RMUtilities.GetHighlightColor(kvp.Key);

                foreach (var pos in kvp.Value)
                {
                    positions.Add(pos);
                    colors.Add(color);
                }
            }

            Api.World.HighlightBlocks(
                byPlayer,
                DEVOURINGVOID_HIGHLIGHT_SLOT,
                positions,
                colors,
                EnumHighlightBlocksMode.Absolute,
                EnumHighlightShape.Arbitrary,
                1f
            );
        }

        private bool IsDevouringVoidMultiblockComplete()
        {
            return GetMissingDevouringVoidBlocks().Count == 0;
        }

        /// <summary>
        /// Marks dirty only when the result flips, so a steady structure does not resend the block
        /// entity every second.
        /// </summary>
        private void RunDevouringVoidMultiblockCheck()
        {
            bool isComplete = IsDevouringVoidMultiblockComplete();

            if (isComplete == MultiblockStructureComplete)
            {
                return;
            }

            MultiblockStructureComplete = isComplete;
            MarkDirty(true);
        }

        /// <summary>
        /// Empty override, so no client sound handling runs from the generation tick.
        /// </summary>
        protected override void HandleSoundClient(float dt)
        {
        }

        /// <summary>
        /// One-second tick: refreshes structure flags, sets generation from sunlight, then on the
        /// server searches for or validates the held creature, roots it while generating, releases
        /// it in light, and clamps essence. Admin blocks just stay full.
        /// </summary>
        private void OnGameTickGenerateEssence(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (Api.World.Side == EnumAppSide.Client) HandleSoundClient(dt);

            // Structure flags are refreshed first so the thresholds and tiers below use this
            // second's layout; the rune and cap checks do nothing on the client.
            RunNexusUpgradeCheckRunes(Api.World, Pos);
            RunNexusUpgradeCheckCap(Api.World, Pos);
            RunDevouringVoidMultiblockCheck();

            if (Api.World.Side.IsServer())
            {

                // Generation follows only time-of-day sunlight at the block: at or below 15 the
                // station generates, above it stops. The flag is marked dirty only when it
                // changes.
                int skylight = Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight);
                bool isDark = skylight <= 15;

                if (isDark)
                {
                    if (!IsGeneratingEssence)
                    {
                        IsGeneratingEssence = true;
                        MarkDirty(true);
                    }
                }
                else
                {
                    if (IsGeneratingEssence)
                    {
                        IsGeneratingEssence = false;
                        MarkDirty(true);
                    }
                }
            }

            // A block whose code path contains -admin- keeps essence at maximum and skips the
            // whole sacrifice logic, on both sides.
            if (Block.Code.Path.Contains("-admin-"))
            {
                if (StoredEssenceCurrent < StoredEssenceMax)
                {
                    StoredEssenceCurrent = StoredEssenceMax;
                    MarkDirty(true);
                }
            }
            else
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    return;
                }

                // The counter grows on every generating tick even when the store is full, but the
                // search or check below runs only while essence is below maximum.
                if (IsGeneratingEssence)
                {
                    oneSecAccum++;

                    if (StoredEssenceCurrent < StoredEssenceMax)
                    {
                        // Threshold in ticks: the default 5 runs the step on the 6th tick, cap 4
                        // halves it to 2.5 so the 3rd tick, and with no target 0.5 makes the
                        // search run every tick, overriding the cap value.
                        float time = EssenceGenerateTimeDarkTick;
                        if (CurrentUpgradeCap >= 4)
                        {
                            time = (float)(EssenceGenerateTimeDarkTick * 0.5f);
                        }
                        if (DarkNexusSacrifice == 0)
                        {
                            time = 0.5f;
                        }

                            if (oneSecAccum > time)
                        {
                            oneSecAccum = 0;

                            if (DarkNexusSacrifice == 0)
                            {
                                // Searches a 4.5-block box around the block centre for living
                                // non-players that have attributes and are not marked mechanical.
                                var entitiesIn = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(),
                                            EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick, (e) => !(e is EntityPlayer) && e.Alive && e.Properties.Attributes != null && !e.Properties.Attributes.IsTrue("isMechanical"));

                                if (entitiesIn != null)
                                {
                                    for (int i = 0; i < entitiesIn.Count(); i++)
                                    {
                                        var entity = (Entity)entitiesIn.GetValue(i);
                                        if (entity is EntityAgent listedentity)
                                        {
                                            if (listedentity is EntityPlayer) { continue; }

                                            bool hasSpecialCheck = false;

                                            // Entities from this code domain are always excluded.
                                            if (listedentity.Code.Domain.Equals("feralkinship"))
                                            {
                                                hasSpecialCheck = true;
                                            }

                                            // Ignore entries become prefixes by removing the
                                            // asterisk: an entry of wolf-* becomes wolf- and
                                            // matches every path starting with it.
                                            if (DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count() > 0)
                                            {

                                                for (int j = 0; j < DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count(); j++)
                                                {

                                                    var tempJ = DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST[j].Replace("*", "");

                                                    if (listedentity.Code.Path.StartsWith(tempJ))
                                                    {
                                                        hasSpecialCheck = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            // Entities with a generation attribute of 10 or more,
                                            // tamed ones and pets are excluded as well.
                                            if (listedentity.WatchedAttributes.GetInt("generation", 0) >= 10)
                                            {
                                                hasSpecialCheck = true;
                                            }

                                            var attr = listedentity.Properties.Attributes;
                                            if (attr != null)
                                            {
                                                if (attr.IsTrue("tamed") == true)
                                                {
                                                    hasSpecialCheck = true;
                                                }
                                            }

                                            if (listedentity is EntityPetRM)
                                            {
                                                hasSpecialCheck = true;
                                            }

                                            if (!hasSpecialCheck)
                                            {
                                                if (listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                                                {
                                                    if (!hasDirectContact(listedentity, 6, 6))
                                                    {
                                                        continue;
                                                    }

                                                    // Only entities whose max health is at or below the
                                                    // configured limit are taken; the loop does not stop
                                                    // after a match, so the last qualifying entity in
                                                    // the search result becomes the target.
                                                    if (listedentity.GetBehavior<EntityBehaviorHealth>().MaxHealth
                                                        <= DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH)
                                                    {
                                                        DarkNexusSacrifice = listedentity.EntityId;
                                                        MarkDirty(true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a target held, confirms it is still an alive entity with
                                // health inside the search box; otherwise the target is dropped so
                                // a later tick searches again.
                                var entitiesIn = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(),
                                           EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick);

                                bool entityExists = false;

                                if (entitiesIn != null)
                                {
                                    for (int i = 0; i < entitiesIn.Count(); i++)
                                    {
                                        var entity = (Entity)entitiesIn.GetValue(i);
                                        if (entity is EntityAgent listedentity)
                                        {
                                            if (listedentity is EntityPlayer) { continue; }

                                            if (listedentity.EntityId == DarkNexusSacrifice && listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                                            {

                                                entityExists = true;
                                                MarkDirty(true);
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!entityExists)
                                {
                                    DarkNexusSacrifice = 0;
                                    MarkDirty(true);
                                }
                            }

                            MarkDirty(true);
                        }
                    }
                }

                // While generating, the held creature is rooted every second and flagged as
                // flying, a flag that the release paths later clear.
                if (IsGeneratingEssence && DarkNexusSacrifice != 0)
                {
                    if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                    {
                        ApplyRootTaskAI(listedentity);

                        if (!listedentity.Controls.IsFlying) ApplyEffectToSacrifice(listedentity, true);
                    }
                }

                // When sunlight returns, a held creature's flying flag is cleared and the target
                // dropped.
                if (!IsGeneratingEssence && DarkNexusSacrifice != 0)
                {
                    if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                    {

                        if (listedentity.Controls.IsFlying) ApplyEffectToSacrifice(listedentity, false);
                    }
                    DarkNexusSacrifice = 0;
                }

                // Keeps stored essence within maximum at the end of the server tick.
                if (StoredEssenceCurrent > StoredEssenceMax)
                {
                    StoredEssenceCurrent = StoredEssenceMax;
                }
            }
        }

        /// <summary>
        /// Quarter-second server tick that does the draining: it releases the creature when the
        /// store is full, and otherwise, once the tier's interval has passed, pulls the creature
        /// onto the block, damages it and adds essence.
        /// </summary>
        public void DevouringSacrifice(float dt)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                return;
            }

            oneSecAccum1 += dt;

            // Drain interval in seconds by cap: 2 below tier 2, 1 at tier 2, 0.5 at tier 3, 0.1 at
            // tier 4. With a 250 ms tick, tier 3 drains every second call and tier 4 on every
            // call.
            float tickamount = 2f;

            if (CurrentUpgradeCap >= 4)
            {
                tickamount = 0.1f;
            } else
            if (CurrentUpgradeCap >= 3)
            {
                tickamount = 0.5f;
            } else
            if (CurrentUpgradeCap >= 2)
            {
                tickamount = 1f;
            }


            // A full store releases the creature at once, even between intervals, and marks dirty
            // so clients see the release.
            if (StoredEssenceCurrent >= StoredEssenceMax && DarkNexusSacrifice != 0)
            {
                StoredEssenceCurrent = StoredEssenceMax;

                if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                {
                    if (listedentity.Controls.IsFlying) ApplyEffectToSacrifice(listedentity, false);
                }

                DarkNexusSacrifice = 0;
                MarkDirty(true);
            }
            else if (oneSecAccum1 >= tickamount)
            {
                oneSecAccum1 = 0;

                if (DarkNexusSacrifice != 0)
                {
                    // Per-drain essence uses the no-tier amount at cap 0 and the matching tier
                    // amount otherwise; cap 2 uses the Tier2 value.
                    int essenceAmountDarkTick = EssenceGenerateAmountDarkTickNoTier;

                    if (CurrentUpgradeCap >= 4)
                    {
                        essenceAmountDarkTick = EssenceGenerateAmountDarkTickTier4;
                    }
                    else if (CurrentUpgradeCap >= 3)
                    {
                        essenceAmountDarkTick = EssenceGenerateAmountDarkTickTier3;
                    }
                    else if (CurrentUpgradeCap >= 2)
                    {
                        essenceAmountDarkTick = EssenceGenerateAmountDarkTickTier2;
                    }
                    else if (CurrentUpgradeCap >= 1)
                    {
                        essenceAmountDarkTick = EssenceGenerateAmountDarkTickTier1;
                    }

                    if (Api.World.GetEntityById(DarkNexusSacrifice) is Entity entity && entity is EntityAgent listedentity)
                    {
                        if (listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                        {
                            DamageSource damagesourceElSkup = new DamageSource
                            {
                                Source = EnumDamageSource.Block,
                                Type = EnumDamageType.Suffocation,
                                SourceBlock = base.Block
                            };

                            // Squared distance to the block's corner coordinate; at one block or
                            // more the creature is moved to the centre of the block's footprint at
                            // the block's own Y.
                            if (listedentity.Pos.SquareDistanceTo((float)Pos.X, (float)Pos.Y, (float)Pos.Z) >= 1)
                            {
                                listedentity.TeleportToDouble(Pos.X + 0.5f, Pos.Y + 0, Pos.Z + 0.5f);
                            }

                            float damageamount = EssenceGenerateHPDarkTick;

                            if (CurrentUpgradeCap >= 4)
                            {
                                damageamount = EssenceGenerateHPDarkTick - 0f;
                            }

                            // Damage goes through the health behavior directly with a suffocation
                            // source naming this block, then health is marked dirty so clients
                            // receive the new value.
                            listedentity.GetBehavior<EntityBehaviorHealth>().OnEntityReceiveDamage(damagesourceElSkup, ref damageamount);
                            listedentity.GetBehavior<EntityBehaviorHealth>().MarkDirty();

                            int essenceAmountDarkTickIn = essenceAmountDarkTick;
                            if (listedentity.Code.Path.Contains("drifter-") || listedentity.Code.Path.Contains("shiver-") || listedentity.Code.Path.Contains("bowtorn-"))
                            {
                                essenceAmountDarkTickIn = (int)(essenceAmountDarkTick * 1);
                            }

                            // Essence is capped at maximum: stored 995, max 1000 and an amount of
                            // 20 give 1000.
                            StoredEssenceCurrent = Math.Min(StoredEssenceCurrent + essenceAmountDarkTickIn, StoredEssenceMax);

                            RMHelpers.RunBlockParticleSpawning(Api.World, listedentity.Pos.X, listedentity.Pos.Y, listedentity.Pos.Z, EParticleSpellEffects.devouringvoidentitydamage.ToString(), 1f);

                            // If this drain killed the creature, the target is cleared and the
                            // body may despawn.
                            if (!listedentity.Alive)
                            {
                                DarkNexusSacrifice = 0;
                                listedentity.AllowDespawn = true;
                            }
                            MarkDirty(true);
                        }
                        else
                        {
                            // A target without health or already dead is dropped without adding
                            // essence.
                            DarkNexusSacrifice = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts seconds after Interact started the timer; once the count passes 10, on the 11th
        /// tick, this client's highlights are cleared and the timer stops.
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
                    ClearDevouringVoidHighlights(capi.World.Player);
                    CanSeeMissingBlocks = false;
                }
                IsTimerForHighlightResetRunning = false;
                TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// Every 10 s on the server, feeds essence to rust crystals around the block: each eligible
        /// crystal advances its dark ticker by chance, paying essence once its ticker is full, and
        /// loses its progress when the station cannot pay.
        /// </summary>
        void OnGameTickAccumulateRustCrystalTicks(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (Api.World.Side == EnumAppSide.Client)
            {
                return;
            }

            RunNexusUpgradeCheckRunes(Api.World, Pos);

            if (BlockAccess != null)
            {
                // Walks a 5x3x5 box: two blocks out horizontally and one block up and down.
                var from = Pos.AddCopy(-2, -1, -2);
                var to = Pos.AddCopy(2, 1, 2);
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(from, to,
                    (block, x, y, z) =>
                    {
                        if (block.Id == 0) { return; }

                        // Only rust crystals not marked unstable are fed.
                        if (block is BlockElementalCrystalRM && block.Code.Path.Contains("-rust-") && !block.Code.Path.Contains("-unstable-"))
                        {
                            // Next(1, 101) yields 1 to 100, so 51 of the 100 values pass and each
                            // crystal advances on about 51% of ticks.
                            int randomnumber = Api.World.Rand.Next(1, 101);
                            if (randomnumber >= 50)
                            {
                                if (block.Code.Path.Contains("-small-"))
                                {
                                    // The station must hold at least the small cost for the
                                    // crystal to advance; essence is charged only once the ticker
                                    // has reached its maximum, and the ticker still increments
                                    // afterwards. Below the cost, any progress resets to 0.
                                    if (StoredEssenceCurrent >= EssenceCostForRustCrystalTickForSmall)
                                    {
                                        var beCrystal = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) as BlockEntityElementalCrystalRM;
                                        if (beCrystal != null)
                                        {
                                            if (beCrystal.TickerForConvertingToElementalCrystalUsingDark >= beCrystal.MaxTicksForConvertingToElementalCrystal)
                                            {
                                                StoredEssenceCurrent = StoredEssenceCurrent - EssenceCostForRustCrystalTickForSmall;
                                                MarkDirty(true);
                                            }

                                            beCrystal.TickerForConvertingToElementalCrystalUsingDark++;
                                            beCrystal.MarkDirty(true);
                                        }
                                    }
                                    else
                                    {
                                        var beCrystal = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) as BlockEntityElementalCrystalRM;
                                        if (beCrystal != null)
                                        {
                                            if (beCrystal.TickerForConvertingToElementalCrystalUsingDark > 0)
                                            {
                                                beCrystal.TickerForConvertingToElementalCrystalUsingDark = 0;
                                                beCrystal.MarkDirty(true);
                                            }
                                        }
                                    }
                                }

                                // Large crystals follow the same rule with the large cost.
                                if (block.Code.Path.Contains("-large-"))
                                {
                                    if (StoredEssenceCurrent >= EssenceCostForRustCrystalTickForLarge)
                                    {
                                        var beCrystal = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) as BlockEntityElementalCrystalRM;
                                        if (beCrystal != null)
                                        {
                                            if (beCrystal.TickerForConvertingToElementalCrystalUsingDark >= beCrystal.MaxTicksForConvertingToElementalCrystal)
                                            {
                                                StoredEssenceCurrent = StoredEssenceCurrent - EssenceCostForRustCrystalTickForLarge;
                                                MarkDirty(true);
                                            }

                                            beCrystal.TickerForConvertingToElementalCrystalUsingDark++;
                                            beCrystal.MarkDirty(true);
                                        }
                                    }
                                    else
                                    {
                                        var beCrystal = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) as BlockEntityElementalCrystalRM;
                                        if (beCrystal != null)
                                        {
                                            if (beCrystal.TickerForConvertingToElementalCrystalUsingDark > 0)
                                            {
                                                beCrystal.TickerForConvertingToElementalCrystalUsingDark = 0;
                                                beCrystal.MarkDirty(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    },
                    false);
            }

        }

        /// <summary>
        /// Every 500 ms, gives living players near the block the rust sickness effect, using a
        /// wider radius while the rune rings are complete.
        /// </summary>
        void OnTickDebuffRustSickness(float dt)
        {
            Vec3d vec3d = Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);

            // The first search uses the base range; with nobody near and the rune rings
            // incomplete, the second search is skipped.
            Entity[] entitiesIn = Api.World.GetEntitiesAround(vec3d, RustSicknessRange, RustSicknessRange,
                    (e) => e is EntityPlayer && e.Alive);

            bool runes = RunNexusUpgradeCheckRunes(Api.World, Pos);
            if (entitiesIn.Length == 0 && !runes)
                return;

            // With rune rings complete, the search is repeated with the rune range.
            if (CurrentUpgradeRunes)
            {
                entitiesIn = Api.World.GetEntitiesAround(vec3d, RustSicknessRangeWithRunes, RustSicknessRangeWithRunes,
                    (e) => e is EntityPlayer && e.Alive);
            }

            if (entitiesIn != null)
            {
                string stringRustSickness = ESpellNames.rustsickness.ToString();

                for (int i = 0; i < entitiesIn.Count(); i++)
                {
                    Entity entity = (Entity)entitiesIn.GetValue(i);

                    if (entity is EntityPlayer listedplayer)
                    {
                        bool rustSicknessFound = StatusEffects.IsEffectActive(listedplayer, stringRustSickness);
                        long rustSicknessDur = StatusEffects.GetEffectRemainingMilliseconds(listedplayer, stringRustSickness);

                        // Players whose effect has more than 5000 ms left are skipped; others get
                        // it applied again with value 5, so it is refreshed before it runs out
                        // while they stay in range.
                        if (rustSicknessFound && rustSicknessDur > 5000) continue;

                        RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, listedplayer);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the flying control on a non-player: true while held in darkness, false on release.
        /// </summary>
        protected void ApplyEffectToSacrifice(EntityAgent listedentity, bool flying)
        {
            if (listedentity is EntityPlayer) { return; }

            listedentity.Controls.IsFlying = flying;
            MarkDirty(true);
        }

        /// <summary>
        /// One-second server tick moving essence between the station and the vial in slot 1, in the
        /// direction set by IsInLacrimaStorageMode.
        /// </summary>
        void OnTickLacrimaTransfer(float dt)
        {
            if (inventory[SlotLacrima].Empty)
                return;

            ItemStack itemStack = inventory[SlotLacrima].Itemstack;

            // A vial without the stored attribute is set to 0 and the tick ends, so transfer
            // starts on the next tick.
            if (!itemStack.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                itemStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                inventory[SlotLacrima].MarkDirty();
                return;
            }

            if (IsInLacrimaStorageMode)
            {
                // Fill mode moves the smallest of 100, vial space and station essence; if the
                // configured vial maximum were 1000 and the vial held 950 with the station at 300,
                // 50 would move.
                int currentAmount = itemStack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int itemSpace = DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE - currentAmount;

                int transferAmount = Math.Min(LacrimaTransferAmount, itemSpace);
                transferAmount = Math.Min(transferAmount, StoredEssenceCurrent);

                if (transferAmount <= 0)
                    return;

                itemStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentAmount + transferAmount);
                StoredEssenceCurrent -= transferAmount;

                inventory[SlotLacrima].MarkDirty();
                MarkDirty(true);
            }

            if (!IsInLacrimaStorageMode)
            {
                // Drain mode moves the smallest of 100, free station space and vial content:
                // station at 980 of 1000 with 400 in the vial moves 20.
                int currentAmount = itemStack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int missingEssence = StoredEssenceMax - StoredEssenceCurrent;

                int transferAmount = Math.Min(LacrimaTransferAmount, missingEssence);
                transferAmount = Math.Min(transferAmount, currentAmount);

                if (transferAmount <= 0)
                    return;

                itemStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentAmount - transferAmount);
                StoredEssenceCurrent += transferAmount;

                inventory[SlotLacrima].MarkDirty();
                MarkDirty(true);
            }
        }

        /// <summary>
        /// Server only: stops the entity's running AI tasks and runs a root task aimed at the
        /// entity itself, so it stays in place while drained; called every generating second for
        /// the held creature.
        /// </summary>
        protected void ApplyRootTaskAI(EntityAgent listedentity)
        {
            if (listedentity.HasBehavior<EntityBehaviorTaskAI>())
            {
                if (listedentity.World.Side.IsServer())
                {
                    var taskAI = listedentity.GetBehavior<EntityBehaviorTaskAI>();
                    var taskManager = taskAI.TaskManager;

                    // Each running task is stopped by its type so the root task can take over.
                    if (taskManager.ActiveTasksBySlot.Length > 0)
                    {
                        foreach (var task in taskManager.ActiveTasksBySlot) 
                        {
                            if (task != null)
                            {
                                taskManager.StopTask(task.GetType());
                            }
                        }
                    }

                    // Builds the root task from a small JSON config, adds it, fetches it back by
                    // type, points it at the entity, starts it in slot 0, then removes it from the
                    // task list.
                    JToken taskjToken = JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                    var action = new JsonObject(taskjToken);
                    var task1 = new AiTaskSpellEffectRootRM(listedentity, action, action)
                    {
                        targetEntity = listedentity
                    };

                    taskManager.AddTask(task1);
                    var task2 = taskManager.GetTask<AiTaskSpellEffectRootRM>();
                    task2.targetEntity = listedentity;
                    taskManager.ExecuteTask(task2, 0);
                    taskManager.RemoveTask(task1);
                }
            }
        }

        /// <summary>
        /// Returns true when the entity is within both distance limits of the block centre and at
        /// least one of three rays from the block to the entity hits no block.
        /// </summary>
        protected virtual bool hasDirectContact(Entity targetEntity, float minDist, float minVerDist)
        {
            if (targetEntity.Pos.Dimension != Pos.dimension) return false;
            if (targetEntity.Pos == null || targetEntity.SelectionBox == null) return false;

            // Distance is measured from the block centre to the nearest point of the entity's
            // selection box, so large creatures count as near sooner.
            Cuboidd targetBox = targetEntity.SelectionBox.ToDouble()
                .Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            tmpPos.Set(Pos).Add(0.5, 0.5, 0.5);

            double dist = targetBox.ShortestDistanceFrom(tmpPos);
            double verDist = Math.Abs(targetBox.ShortestVerticalDistanceFrom(tmpPos.Y));

            // Both limits are strict: a distance of exactly minDist fails.
            if (dist >= minDist || verDist >= minVerDist) return false;

            Vec3d from = tmpPos.Clone();
            Vec3d to = new Vec3d(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            // Rays start at heights 0, 0.25 and 0.5 above the block centre and the entity's feet;
            // the first ray that hits no block gives contact.
            for (int dy = 0; dy < 3; dy++)
            {
                double offset = dy * 0.25f;

                from.Y = tmpPos.Y + offset;
                to.Y = targetEntity.Pos.Y + offset;

                blockSel = null;
                entitySel = null;

                Api.World.RayTraceForSelection(from, to, ref blockSel, ref entitySel);

                if (blockSel == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns each entry into an anchored regex where an asterisk matches any run of characters:
        /// wolf-* matches wolf-male but not bigwolf-male. Other characters are escaped and match
        /// literally. An empty list or a missing entity path gives false.
        /// </summary>
        public bool IsIgnored(Entity entity)
        {
            if (DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count() == 0)
            {
                return false;
            }

            if ((entity ==  null || entity.Code?.Path == null)) // no entity path
            {
                return false;
            }

            foreach (var entry in DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST)
            {
                string pattern = "^" + Regex.Escape(entry).Replace("\\*", ".*") + "$";

                if (Regex.IsMatch(entity.Code.Path, pattern))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the target filters as one check: alive, not on the ignore list, with health at
        /// or below the configured max, not a pet, not mechanical. Direct contact within the search
        /// distance passes; otherwise a stepped line of sight from the entity's feet to the block
        /// centre decides.
        /// </summary>
        protected bool IsValidSacrificeTarget(EntityAgent entity)
        {
            if (entity == null || !entity.Alive) return false;

            if (IsIgnored(entity)) return false;

            if (!entity.HasBehavior<EntityBehaviorHealth>() ||
                entity.GetBehavior<EntityBehaviorHealth>().MaxHealth > DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH)
                return false;

            if (entity is EntityPetRM) return false;
            if (entity.Properties?.Attributes?.IsTrue("isMechanical") ?? false) return false;

            if (!hasDirectContact(entity, EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick))
            {
                Vec3d bePos = new Vec3d(Pos.X + 0.5f, Pos.Y + 0.5f, Pos.Z + 0.5f);
                Vec3d entityPos = entity.Pos.XYZ;

                if (!HasLineOfSight(entityPos, bePos))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Samples the line every 0.1 blocks from the start toward the end; any block with
        /// collision boxes other than this station type blocks sight. A 3-block line tests about 30
        /// points.
        /// </summary>
        protected bool HasLineOfSight(Vec3d from, Vec3d to)
        {
            Vec3d dir = to.Clone().Sub(from).Normalize();
            double distance = from.DistanceTo(to);
            double step = 0.1;

            Vec3d current = from.Clone();

            for (double i = 0; i < distance; i += step)
            {
                BlockPos pos = current.AsBlockPos;
                Block block = Api.World.BlockAccessor.GetBlock(pos);

                if (block != null 
                    && block.CollisionBoxes != null 
                    && block.CollisionBoxes.Length > 0
                    && !(block is BlockStationDevouringVoidRM))
                {
                    return false;
                }

                current.Add(dir.Clone().Mul(step));
            }

            return true;
        }

        /// <summary>
        /// Server only: counts magic rune blocks in the 3x3 layer at the block's height and in the
        /// 3x3 layer below it. Eight or more in either sets the flag; the station fills the centre
        /// of the upper layer, so there eight means the full ring. The client returns the synced
        /// value unchanged.
        /// </summary>
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    var from = pos.AddCopy(-1, 0, -1);
                    var to = pos.AddCopy(1, 0, 1);
                    int countrunes1 = 0;
                    BlockAccess.Begin();
                    BlockAccess.WalkBlocks(from, to,
                            (block, x, y, z) =>
                            {
                                if (block.Id == 0) { return; }

                                if (block is dravolor.src.common.block.BlockMagicRuneRM)
                                {
                                    countrunes1++;
                                }
                            },
                            false);

                    var from2 = pos.AddCopy(-1, -1, -1);
                    var to2 = pos.AddCopy(1, -1, 1);
                    int countrunes2 = 0;
                    BlockAccess.Begin();
                    BlockAccess.WalkBlocks(from2, to2,
                            (block, x, y, z) =>
                            {
                                if (block.Id == 0) { return; }

                                if (block is dravolor.src.common.block.BlockMagicRuneRM)
                                {
                                    countrunes2++;
                                }
                            },
                            false);

                    // The flag is marked dirty only when it changes.
                    if (countrunes1 >= 8)
                    {
                        if (!CurrentUpgradeRunes)
                        {
                            CurrentUpgradeRunes = true;
                            MarkDirty(true);
                        }
                    }
                    else if (countrunes2 >= 8)
                    {
                        if (!CurrentUpgradeRunes)
                        {
                            CurrentUpgradeRunes = true;
                            MarkDirty(true);
                        }
                    }
                    else
                    {
                        if (CurrentUpgradeRunes)
                        {
                            CurrentUpgradeRunes = false;
                            MarkDirty(true);
                        }
                    }
                }
            }
            return CurrentUpgradeRunes;
        }

        /// <summary>
        /// Server only: tests the four corners for bloodstone, mastercraft, advanced and basic in
        /// that order; the first word found in all four code paths picks the branch, and all four
        /// must then also be the matching block class. Returns the tier detected on this call.
        /// </summary>
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            var tempTier = 0;

            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    var cornerbloodstone1 = pos.AddCopy(-2, 1, -2);
                    var cornerbloodstone2 = pos.AddCopy(2, 1, 2);
                    var cornerbloodstone3 = pos.AddCopy(-2, 1, 2);
                    var cornerbloodstone4 = pos.AddCopy(2, 1, -2);
                    int countbasic = 0;
                    int countadvanced = 0;
                    int countmastercraft = 0;
                    int countbloodstone = 0;

                    // The path test only chooses the branch; if the class test below fails for any
                    // corner, the cap resets instead of falling through to a lower tier.
                    if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)).Code.Path.Contains("bloodstone")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)).Code.Path.Contains("bloodstone")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)).Code.Path.Contains("bloodstone")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)).Code.Path.Contains("bloodstone"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)) is BlockBloodstoneRM)
                        {
                            countbloodstone++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)) is BlockBloodstoneRM)
                        {
                            countbloodstone++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)) is BlockBloodstoneRM)
                        {
                            countbloodstone++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)) is BlockBloodstoneRM)
                        {
                            countbloodstone++;
                        }

                        if (countbloodstone >= 4)
                        {
                            tempTier = 4;
                            // The stored cap is written only while it is 0, and any failed check
                            // resets it to 0; changes are marked dirty without a client redraw.
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = tempTier;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (CurrentUpgradeCap > 0)
                            {
                                CurrentUpgradeCap = 0;
                                MarkDirty(false);
                            }
                        }
                    }
                    else
                    if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countmastercraft++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countmastercraft++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countmastercraft++;
                        }
                        
                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countmastercraft++;
                        }

                        if (countmastercraft >= 4)
                        {
                            tempTier = 3;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = tempTier;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (CurrentUpgradeCap > 0)
                            {
                                CurrentUpgradeCap = 0;
                                MarkDirty(false);
                            }
                        }
                    }
                    else
                    if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)).Code.Path.Contains("advanced")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)).Code.Path.Contains("advanced")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)).Code.Path.Contains("advanced")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)).Code.Path.Contains("advanced"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countadvanced++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countadvanced++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countadvanced++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countadvanced++;
                        }
                        
                        if (countadvanced >= 4)
                        {
                            tempTier = 2;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = tempTier;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (CurrentUpgradeCap > 0)
                            {
                                CurrentUpgradeCap = 0;
                                MarkDirty(false);
                            }
                        }
                    }
                    else
                    if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)).Code.Path.Contains("basic")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)).Code.Path.Contains("basic")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)).Code.Path.Contains("basic")
                        && world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)).Code.Path.Contains("basic"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone1.X, cornerbloodstone1.Y, cornerbloodstone1.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countbasic++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone2.X, cornerbloodstone2.Y, cornerbloodstone2.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countbasic++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone3.X, cornerbloodstone3.Y, cornerbloodstone3.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countbasic++;
                        }

                        if (world.BlockAccessor.GetBlock(new BlockPos(cornerbloodstone4.X, cornerbloodstone4.Y, cornerbloodstone4.Z, Pos.dimension)) is dravolor.src.common.block.BlockRunestoneRM)
                        {
                            countbasic++;
                        }

                        if (countbasic >= 4)
                        {
                            tempTier = 1;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = tempTier;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (CurrentUpgradeCap > 0)
                            {
                                CurrentUpgradeCap = 0;
                                MarkDirty(false);
                            }
                        }
                    }
                    else
                    {
                        if (CurrentUpgradeCap > 0)
                        {
                            CurrentUpgradeCap = 0;
                            MarkDirty(false);
                        }
                    }
                    
                }
            }
            return tempTier;
        }

        /// <summary>
        /// Cap tier plus one when the rune rings are complete: cap 3 with runes gives 4, cap 0
        /// without runes gives 0.
        /// </summary>
        public int EssenceGenerationModifier()
        {
            int modifier = 0;

            if (CurrentUpgradeRunes)
            {
                modifier = modifier + 1;
            }

            var returningModifier = CurrentUpgradeCap + modifier;

            return returningModifier;
        }

        /// <summary>
        /// Sends the message only when called on the client; on the server nothing is sent.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        /// <summary>
        /// Returns at once if already disposed, so a removal followed by an unload does not
        /// unregister or dispose twice.
        /// </summary>
        private void DisposeRenderer()
        {
            if (renderer == null) return;

            if (Api is ICoreClientAPI capi)
            {
                capi.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
            }

            renderer.Dispose();
            renderer = null;
        }

        /// <summary>
        /// Closes and disposes the station dialog, then clears the reference so a later call does
        /// nothing.
        /// </summary>
        private void DisposeDialog()
        {
            if (clientDialog != null)
            {
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }
        }
    }
}
