/*
 * Runs a fuel-burning essence station. Once per second, the fuel item in slot 0 advances a timer.
 * When the timer reaches that item's time, the item is consumed and its essence amount, raised by
 * the runestone tier, is added to the stored pool. Separate tick listeners share that pool: every
 * second on the server, essence moves between the pool and the item in slot 1, and every ten
 * seconds nearby rust crystals draw from it. The same ticks recheck the rune rings and the four
 * corner runestones, which set CurrentUpgradeRunes and CurrentUpgradeCap, while the frame check
 * drives client highlights and a half-second server tick sickens nearby players. Clients receive
 * state through the tree attributes written in ToTreeAttributes and read in FromTreeAttributes.
 */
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
using Vintagestory.GameContent;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.slot.obelisk;
using dravolor.src.common.slot.station;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Holds two slots, the stored essence pool from its base class, and the upgrade flags.
    /// Everything it does is driven by the tick listeners registered in Initialize, so nothing
    /// happens on a side until Initialize has run there.
    /// </summary>
    public class BlockEntityStationObeliskRM : BEMSEssenceProviderRM
    {
        public static string NAME { get; } = "BlockEntityStationObeliskRM";

        /// <summary>
        /// Offsets from the obelisk to the four runestone positions, which are the corners of a 5×5
        /// square two blocks above it. GetMissingObeliskBlocks walks this list, while
        /// RunNexusUpgradeCheckCap repeats the same four offsets inline, so a change to the frame
        /// shape has to be made in both places.
        /// </summary>
        private static readonly List<Vec3i> UpgradeRunestones = new List<Vec3i>
        {
            new Vec3i(-2, 2, -2),
            new Vec3i(2, 2, 2),
            new Vec3i(-2, 2, 2),
            new Vec3i(2, 2, -2),
        };

        /// <summary>
        /// Tree keys shared by the saved block entity tree and the dialog tree. The dialog
        /// therefore reads the processing timer under the same names that ToTreeAttributes writes.
        /// </summary>
        protected string NexusInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string NexusInputItemProcessingTimeCurrentTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
        /// <summary>
        /// Prefix of the inventory id; Initialize appends the block position so that each obelisk
        /// gets its own id.
        /// </summary>
        protected string ObeliskInventoryIDTextOnly { get; } = "obeliskinventoryid";

        /// <summary>
        /// The open obelisk dialog on the client, or null. OnSlotModified and FromTreeAttributes
        /// push fresh values into its attribute tree only while it is set.
        /// </summary>
        private GuiDialogStationObeliskRM clientDialog;

        public MagicalTraitsRM MagicalTraitRM;

        /// <summary>
        /// Direction of the lacrima transfer: true moves essence from the obelisk into the slot 1
        /// item, and false moves it from the item back into the obelisk. It is saved and synced
        /// under its own tree key.
        /// </summary>
        public bool IsInLacrimaStorageMode { get; set; }
        /// <summary>
        /// Seconds of burning accumulated on the current fuel item. It is reset to zero each time
        /// an item is consumed or the fuel stops, and GetBlockInfo treats a value above zero as
        /// running.
        /// </summary>
        public float EssenceProcessingTimeCurrent { get; set; }
        /// <summary>
        /// Seconds the current fuel item needs, copied each tick from that item's
        /// EssenceGenerateTime value; zero while idle.
        /// </summary>
        public float EssenceProcessingTimeMax { get; set; }
        /// <summary>
        /// True when either 3×3 rune layer, at the obelisk's level or one below, holds at least
        /// eight magic runes. It widens the rust sickness search in OnTickDebuffRustSickness and
        /// hides the rune hint in GetBlockInfo.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }
        /// <summary>
        /// Runestone tier from 0 to 3, set by RunNexusUpgradeCheckCap: 1 for four basic, 2 for four
        /// advanced and 3 for four mastercraft runestones. EssenceGenerationModifier returns it so
        /// that the fuel multiplier can be chosen.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }
        /// <summary>
        /// Whether GetMissingObeliskBlocks found nothing missing. It is not written to the tree, so
        /// each side recomputes it every second in RunObeliskMultiblockCheck. The client copy gates
        /// the sneak-click highlight toggle.
        /// </summary>
        public bool MultiblockStructureComplete { get; set; }

        public override string InventoryClassName => "StationObeliskContents";

        /// <summary>
        /// Localised title used by both dialog factories.
        /// </summary>
        public virtual string DialogTitle
        {
            get
            {
                return Lang.Get("Obelisk");
            }
        }

        /// <summary>
        /// Null when the block has no animatable behaviour, which is why Initialize checks it
        /// before starting the animator.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        protected List<MultiblockStructure> msPossibleListRitual = new List<MultiblockStructure>();
        protected List<MultiblockStructure> msPossibleListUpgrade = new List<MultiblockStructure>();

        /// <summary>
        /// Inventory indices: slot 0 takes fuel items and slot 1 holds the lacrima item used for
        /// transfers. The constructor's slot factory and every tick compare against these values.
        /// </summary>
        public int SlotFuel = 0;
        public int SlotLacrima = 1;

        /// <summary>
        /// For each fuel item, the first value is the essence added when one item is used up and
        /// the second is the seconds of burning it takes. For example, rusty dust gives 2 essence
        /// every 15 seconds with no runestones. OnGameTickGenerateEssence scales the amount by the
        /// runestone tier but never the time.
        /// </summary>
        public int EssenceGenerateAmountRustyDust = 2;
        public int EssenceGenerateTimeRustyDust = 15;
        public int EssenceGenerateAmountRusticCompound = 10;
        public int EssenceGenerateTimeRusticCompound = 30;
        public int EssenceGenerateAmountSmallRustCrystal = 16;
        public int EssenceGenerateTimeSmallRustCrystal = 45;
        public int EssenceGenerateAmountCompressedRustyDust = 16;
        public int EssenceGenerateTimeCompressedRustyDust = 120;
        public int EssenceGenerateAmountNeutralPrimordialFragment = 20;
        public int EssenceGenerateTimeNeutralPrimordialFragment = 60;
        public int EssenceGenerateAmountRiftCharge = 24;
        public int EssenceGenerateTimeRiftCharge = 90;
        public int EssenceGenerateAmountLargeRustCrystal = 32;
        public int EssenceGenerateTimeLargeRustCrystal = 300;
        public int EssenceGenerateAmountNeutralRustyGear = 100;
        public int EssenceGenerateTimeNeutralRustyGear = 180;
        public int EssenceGenerateAmountNeutralTemporalGear = 900;
        public int EssenceGenerateTimeNeutralTemporalGear = 480;
        public int EssenceGenerateAmountSoulShard = 250;
        public int EssenceGenerateTimeSoulShard = 120;
        public int EssenceGenerateAmountNeutralArtifactCore = 300;
        public int EssenceGenerateTimeNeutralArtifactCore = 300;

        /// <summary>
        /// Most essence moved per lacrima tick in either direction. The server tick runs once a
        /// second, so this is essence per second.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }

        /// <summary>
        /// Essence charged when a small or large rust crystal's counter is already at its maximum
        /// during a crystal tick. Initialize sets these to 50 and 500.
        /// </summary>
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        public int EssenceCostForRustCrystalTickForLarge { get; set; }

        /// <summary>
        /// Client-side countdown for clearing missing-block highlights. Interact starts it,
        /// OnGameTickHighlights adds one per second, and the highlights are cleared after eleven
        /// ticks.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        public int TimerForHighlightReset { get; set; }

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        /// <summary>
        /// Highlight slot id shared by HighlightMissingObeliskBlocks and ClearObeliskHighlights, so
        /// clearing with an empty list replaces exactly the highlights this obelisk drew.
        /// </summary>
        private static readonly int OBELISK_HIGHLIGHT_SLOT = 9414;

        public float CurrentEssenceGenerationModifier { get; set; }

        /// <summary>
        /// Sets MaxSlots before building the inventory, because InventoryGeneric is sized from it.
        /// The transfer amount starts at 100 and the traits start as "none".
        /// </summary>
        public BlockEntityStationObeliskRM()
        {
            this.MaxSlots = 2;
            this.LacrimaTransferAmount = 100;

            this.IsTimerForHighlightResetRunning = false;
            this.TimerForHighlightReset = 0;

            this.MagicalTraitRM = new MagicalTraitsRM("none");

            // Slot factory: id 0 becomes a fuel slot and id 1 a lacrima slot. With MaxSlots at 2,
            // the output-slot fallback is never reached.
            inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
            {
                if (id == SlotFuel) return new ItemSlotObeliskFuel(self);
                if (id == SlotLacrima) return new ItemSlotEssenceGeneratorLacrimaNeutral(self);
                return new ItemSlotOutput(self);
            });
            // These hooks run on both sides. Slot changes refresh the fuel timer and dialog, and
            // closing the inventory clears highlights and the inventory dialog.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        public override void Initialize(ICoreAPI api)
        {
            // Base initialisation must run first so that Api and the inherited members are set
            // before the inventory is positioned and bound.
            base.Initialize(api);
            this.capi = api as ICoreClientAPI;
            inventory.Pos = Pos;
            // The inventory id includes the block position, so an obelisk at 10/64/-5 gets
            // "obeliskinventoryid-10/64/-5" and each obelisk's inventory is distinct.
            inventory.LateInitialize(ObeliskInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            this.EssenceCostForRustCrystalTickForSmall = 50;
            this.EssenceCostForRustCrystalTickForLarge = 500;

            // The essence tick runs every second on both sides, so the client also rechecks the
            // frame and handles its sound. The crystal tick runs every ten seconds, starts 150 ms
            // after registration, and returns at once on the client.
            this.RegisterGameTickListener(new Action<float>(OnGameTickGenerateEssence), 1000, 0);
            this.RegisterGameTickListener(new Action<float>(OnGameTickAccumulateRustCrystalTicks), 10000, 150);

            // Lacrima transfers and rust sickness change items and player effects, so only the
            // server registers them. The sickness tick waits one second before its first run.
            if (api.World.Side.IsServer())
            {
                this.RegisterGameTickListener(new Action<float>(OnTickLacrimaTransfer), 1000, 0);
                this.RegisterGameTickListener(new Action<float>(OnTickDebuffRustSickness), 500, 1000);
            }

            // Highlights are only shown on the client, so clearing them is registered only there.
            if (api.World.Side.IsClient())
            {
                this.RegisterGameTickListener(new Action<float>(OnGameTickHighlights), 1000, 0);
            }

            if (api.World.Side == EnumAppSide.Client)
            {
                // The animator is turned by the block shape's Y rotation so that animations match
                // the placed orientation.
                if (animUtil != null)
                {
                    float sameRot2 = Block.Shape.rotateY;
                    animUtil?.InitializeAnimator("obelisk", null, null, new Vec3f(0f, sameRot2, 0f));
                }
                // Loads a looping sound at the block position with a range of 2; loading does not
                // start it.
                this.translocatingSound = (api as ICoreClientAPI).World.LoadSound(new SoundParams
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = 0.5f,
                    Range = 2f
                });
            }
        }

        /// <summary>
        /// Players whose magic-unlocked watched attribute is not set to true get a single message
        /// and none of the base or obelisk info.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (!(forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }

            base.GetBlockInfo(forPlayer, dsc);

            if (this.Block != null)
            {
                // Three idle lines, replaced by three running lines while a fuel item is burning.
                string[] currentstate = new string[]
                {
                    Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-1"),
                    Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-2"),
                    Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-3"),
                };

                if (EssenceProcessingTimeCurrent > 0)
                {
                    currentstate = new string[]
                    {
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3"),
                    };
                }

                // Picks one of the three lines by whole seconds of world time, so the text changes
                // each second. At 7400 ms, for example, 7 % 3 gives index 1.
                dsc.AppendLine(currentstate[(int)(Api.World.ElapsedMilliseconds / 1000.0f) % 3]);
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", this.StoredEssenceCurrent, this.StoredEssenceMax));
                dsc.AppendLine("================================");

                // The runestone hints are shown only on the client, where capi is set. The first
                // pair appears when no tier is active, and the other line once any tier is active.
                if (Api.World.Side.IsClient() && CurrentUpgradeCap == 0)
                {
                    IPlayer player = capi.World.Player;
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));
                    dsc.AppendLine("================================");
                }

                if (Api.World.Side.IsClient() && CurrentUpgradeCap > 0)
                {
                    IPlayer player = capi.World.Player;
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));
                    dsc.AppendLine("================================");
                }

                // Shown whenever the rune rings are incomplete. CurrentUpgradeRunes is only
                // computed on the server and reaches the client through the tree.
                if (!CurrentUpgradeRunes)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-surroundwithmagicrunes"));
                    dsc.AppendLine("================================");
                }
            }
        }

        /// <summary>
        /// Reads the same keys that ToTreeAttributes writes. Missing bool keys default to false and
        /// missing numbers to zero.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // Api is null when the tree is loaded before Initialize, so resolving item stacks
            // against the world is skipped in that case.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }

            IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            EssenceProcessingTimeCurrent = tree.GetFloat(NexusInputItemProcessingTimeCurrentTextOnly);
            EssenceProcessingTimeMax = tree.GetFloat(NexusInputItemProcessingTimeMaxTextOnly);
            CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm");

            // On the client, a received tree carries new server values. The block is redrawn and
            // an open dialog gets the new essence and timer values.
            if (Api?.Side == EnumAppSide.Client)
            {
                this.MarkDirty(true);
                if (clientDialog != null)
                {
                    SetDialogValues(clientDialog.Attributes);
                }
            }
        }

        /// <summary>
        /// The inventory goes into its own "inventory" subtree, which FromTreeAttributes reads back
        /// with GetTreeAttribute.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;

            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", IsInLacrimaStorageMode);
            tree.SetFloat(NexusInputItemProcessingTimeCurrentTextOnly, EssenceProcessingTimeCurrent);
            tree.SetFloat(NexusInputItemProcessingTimeMaxTextOnly, EssenceProcessingTimeMax);
            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", CurrentUpgradeCap);
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Clears any multiblock highlight on the closing client and disposes the inventory dialog.
        /// It then marks the chunk modified so that the slot contents are saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                msHighlighted?.ClearHighlights(Api.World, player);
            }

            invDialog?.Dispose();
            invDialog = null;

            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Refreshes the Block reference from the world before any checks. An emptied fuel slot
        /// stops the burn timer, so taking out the fuel loses the seconds already burned on the
        /// current item.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            this.Block = Api.World.BlockAccessor.GetBlock(this.Pos);

            if (slot == SlotFuel)
            {
                if (inventory[slot].Empty)
                {
                    ResetEssenceAndItemInfo();
                }
            }

            // Only update the dialog if on the client side / if the dialog is present
            if (this.Api is ICoreClientAPI && clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            }

            // Marks the chunk modified so that the changed slot is saved with it.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        /// <summary>
        /// The checks run in this order: magic not unlocked, holding a resonator, wand or staff,
        /// sneak toggle of highlights, empty hand, then any other held stack. Only the two dialog
        /// branches return true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!(byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            else if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                // Holding any of these four tool types returns false without opening a dialog.
                return false;
            }

            // Client only. With the frame incomplete, a sneak click toggles the missing-block
            // highlight. CanSeeMissingBlocks records whether highlights are showing, and Interact
            // also starts the eleven-second automatic clear.
            if (Api.World.Side.IsClient() && byPlayer.Entity.Controls.Sneak && !MultiblockStructureComplete)
            {
                if (CanSeeMissingBlocks)
                {
                    ClearObeliskHighlights(byPlayer);
                    CanSeeMissingBlocks = false;
                }
                else
                {
                    Interact(byPlayer, true);
                    CanSeeMissingBlocks = true;
                }

                return false;
            }

            // On the server this branch returns true without doing anything; the dialog opens only
            // on the client.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                // Hand empty - open storage dialog
                if (Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, () => CreateInventoryDialog());
                }
                return true;
            }

            // Any other stack, including a held block whose Item is null, opens the obelisk dialog
            // through the second factory.
            if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
                // Open resonator/caster dialog
                if (Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, () => CreateResonatorCasterDialog());
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the stored essence and the fuel timer into a dialog attribute tree, under the
        /// same keys the block entity tree uses.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetInt(StoredEssenceCurrentTextOnly, StoredEssenceCurrent);
            dialogTree.SetFloat(NexusInputItemProcessingTimeCurrentTextOnly, this.EssenceProcessingTimeCurrent);
            dialogTree.SetFloat(NexusInputItemProcessingTimeMaxTextOnly, this.EssenceProcessingTimeMax);
        }

        /// <summary>
        /// Both removal paths close and dispose the client dialog before the base cleanup runs.
        /// </summary>
        public override void OnBlockRemoved()
        {
            DisposeDialog();
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            DisposeDialog();
            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// Handles the server's Close packet by closing the inventory for the local player and
        /// tearing down the inventory dialog. Other packet ids are ignored.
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
        /// Restarts the highlight countdown on every call, even when nothing is missing. With parts
        /// missing, it shows an error with the count of wrong positions, highlights them and
        /// returns false. Otherwise it returns true only if the active hotbar slot is empty.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            IsTimerForHighlightResetRunning = true;
            TimerForHighlightReset = 0;

            var missingObeliskBlocks = GetMissingObeliskBlocks();
            if (missingObeliskBlocks.Count > 0)
            {
                // Total across all categories. Runestones are the only category
                // GetMissingObeliskBlocks produces, so the count is at most 4.
                int count = 0;
                foreach (var val in missingObeliskBlocks.Values)
                {
                    count += val.Count;
                }

                if (capi != null)
                {
                    capi.TriggerIngameError(this, "incomplete", Lang.Get("<strong>Incomplete oculus frame, {0} blocks are missing or wrong.</strong>", count));
                }

                HighlightMissingObeliskBlocks(byPlayer, missingObeliskBlocks);

                // Consider interaction unsuccessful if structure is incomplete
                return false;
            }

            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (hotbarSlot.Empty)
            {
                return true;
            }

            return false;
        }

        private Dictionary<string, List<BlockPos>> GetMissingObeliskBlocks()
        {
            // Returns missing or wrong positions grouped by category; an empty dictionary means
            // the frame is complete. A position that is not a runestone, or a runestone with no
            // recognised tier, is listed and rules out the mixed-tier case. If all four have tiers
            // but any differs from the first, all four are listed, so basic, advanced, advanced,
            // advanced lists every corner. With one corner missing, only that corner is listed,
            // even if the other three are mixed.
            Dictionary<string, List<BlockPos>> missingBlocks = new Dictionary<string, List<BlockPos>>();

            // If all runestones are the correct type, but they aren't all the same (e.g. one is basic, two are advanced, one is mastercraft)
            // we can report all runestones as missing.
            bool allRunesCorrectTypeButNotSameType = true;
            string previousTierGoodForStructure = null;
            bool runeDifferentTierThanFirstOne = false;
            List<BlockPos> runestonePositionsToCheck = new List<BlockPos>();

            foreach (Vec3i vecOffset in UpgradeRunestones)
            {
                BlockPos blockCheckPos = Pos.AddCopy(vecOffset.X, vecOffset.Y, vecOffset.Z);
                runestonePositionsToCheck.Add(blockCheckPos);

                Block block = Api.World.BlockAccessor.GetBlock(blockCheckPos);
                if (!(block is BlockRunestoneRM))
                {
                    allRunesCorrectTypeButNotSameType = false;
                    AddMissingObeliskBlock(missingBlocks, "runestone", blockCheckPos);
                    continue;
                }

                string tierForObelisk = GetObeliskRunestoneTier(block);
                if (tierForObelisk == null)
                {
                    allRunesCorrectTypeButNotSameType = false;
                    AddMissingObeliskBlock(missingBlocks, "runestone", blockCheckPos);
                    continue;
                }
                else
                {
                    // The first valid tier becomes the reference that every later corner is
                    // compared against.
                    if (previousTierGoodForStructure == null)
                    {
                        // Nothing to compare against yet.
                        previousTierGoodForStructure = tierForObelisk;
                        continue;
                    }

                    // A mismatch is only recorded here. The corners are listed after the loop so
                    // that all four are reported together.
                    if (!previousTierGoodForStructure.Equals(tierForObelisk))
                    {
                        runeDifferentTierThanFirstOne = true;
                        continue;
                    }
                }

            }

            if (allRunesCorrectTypeButNotSameType && runeDifferentTierThanFirstOne)
            {
                foreach (BlockPos bposIt in runestonePositionsToCheck)
                {
                    AddMissingObeliskBlock(missingBlocks, "runestone", bposIt);
                }
            }

            return missingBlocks;
        }

        /// <summary>
        /// Derives the tier from the block code path, checking mastercraft, then advanced, then
        /// basic. A path containing two of these words gets the first one matched. A null block, a
        /// block without a code, or a path containing none of the words gives null.
        /// </summary>
        private string GetObeliskRunestoneTier(Block blockIn)
        {
            if (blockIn?.Code == default(AssetLocation))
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
        /// Creates the category list on first use and skips a position already listed, so a corner
        /// reported more than once is added only once.
        /// </summary>
        private void AddMissingObeliskBlock(Dictionary<string, List<BlockPos>> missingBlocksIn, string blockTypeIn, BlockPos blockPosIn)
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
        /// Replaces this obelisk's highlight slot with an empty list for the given player, which
        /// removes the boxes. A null player does nothing.
        /// </summary>
        private void ClearObeliskHighlights(IPlayer byPlayer)
        {
            if (byPlayer == null)
            {
                return;
            }

            Api.World.HighlightBlocks(byPlayer, OBELISK_HIGHLIGHT_SLOT, new List<BlockPos>(), EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary);
        }

        /// <summary>
        /// Builds two parallel lists, one colour per position, with the colour looked up once per
        /// category. The lists must stay the same length and order for the highlight call.
        /// </summary>
        private void HighlightMissingObeliskBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
        {
            List<BlockPos> highlightBlocks = new List<BlockPos>();
            List<int> highlightColors = new List<int>();

            foreach (KeyValuePair<string, List<BlockPos>> missingBlocksEntry in missingBlocksIn)
            {
                int highlightColor = RMUtilities.GetHighlightColor(missingBlocksEntry.Key);
                foreach (BlockPos blockPos in missingBlocksEntry.Value)
                {
                    highlightBlocks.Add(blockPos);
                    highlightColors.Add(highlightColor);
                }
            }

            Api.World.HighlightBlocks(byPlayer, OBELISK_HIGHLIGHT_SLOT, highlightBlocks, highlightColors, EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary, 1.0f);
        }

        /// <summary>
        /// True when no position is missing; each call runs the full frame scan.
        /// </summary>
        private bool IsObeliskMultiblockComplete()
        {
            var missingObeliskBlocks = GetMissingObeliskBlocks();
            return missingObeliskBlocks.Count == 0;
        }

        /// <summary>
        /// Writes the flag and redraws only when the result changes, so a steady frame does not
        /// mark the block dirty every second.
        /// </summary>
        private void RunObeliskMultiblockCheck()
        {
            var isComplete = IsObeliskMultiblockComplete();
            if (isComplete != MultiblockStructureComplete)
            {
                MultiblockStructureComplete = isComplete;
                this.MarkDirty(true);
            }
        }

        /// <summary>
        /// Runs every second on both sides. The upgrade and frame checks come first so that the
        /// fuel multiplier uses this tick's runestone tier. The rune and cap checks only do work on
        /// the server.
        /// </summary>
        private void OnGameTickGenerateEssence(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (Api.World.Side == EnumAppSide.Client)
            {
                HandleSoundClient(dt);
            }

            this.RunNexusUpgradeCheckRunes(Api.World, Pos);
            this.RunNexusUpgradeCheckCap(Api.World, Pos);

            RunObeliskMultiblockCheck();

            // While a fuel item is burning, the block is marked dirty every tick so that clients
            // see the timer advance.
            if (EssenceProcessingTimeCurrent > 0)
            {
                this.MarkDirty(true);
            }

            // Blocks whose code path contains "-admin-" are filled to the maximum each tick and
            // never burn fuel. The early return also skips the final clamp.
            if (this.Block.Code.Path.Contains("-admin-"))
            {
                if (StoredEssenceCurrent < StoredEssenceMax)
                {
                    StoredEssenceCurrent = StoredEssenceMax;
                    this.MarkDirty(true);
                }
                return;
            }

            // Fuel burning happens only on the server; clients get the results through the synced
            // tree.
            if (Api.World.Side == EnumAppSide.Server)
            {
                if (this.inventory[this.SlotFuel].Empty == false)
                {

                    // Each branch matches one exact code path, so at most one branch runs per
                    // tick. Every branch has the same shape: scale the amount by tier, set the
                    // item's time as the maximum, then either advance the timer or reset it when
                    // the pool is full.
                    if (this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rustydust"))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountRustyDust;
                        int essenceTimeToUse = this.EssenceGenerateTimeRustyDust;

                        // Tier 3 doubles the amount, tier 2 multiplies it by 1.66 and tier 1 by
                        // 1.33, truncated to int. For rusty dust that gives 4, then 3 (2 × 1.66 =
                        // 3.32), then 2 (2 × 1.33 = 2.66), so tier 1 adds nothing here.
                        if (EssenceGenerationModifier() >= 3) 
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRustyDust * 2.0f);
                        } 
                        else if (EssenceGenerationModifier() >= 2) 
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRustyDust * 1.66f);
                        } 
                        else if (EssenceGenerationModifier() >= 1) 
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRustyDust * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        // With the pool full the timer is cleared, so burning restarts from zero
                        // once essence is drawn off.
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Rustic compound: the base of 10 becomes 20, 16 or 13 essence at tiers 3, 2
                    // and 1 after truncation, every 30 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rusticcompound")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountRusticCompound;
                        int essenceTimeToUse = this.EssenceGenerateTimeRusticCompound;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRusticCompound * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRusticCompound * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRusticCompound * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Small rust crystal item: a base of 16 becomes 32, 26 or 21 by tier, every 45
                    // seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-small-up")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountSmallRustCrystal;
                        int essenceTimeToUse = this.EssenceGenerateTimeSmallRustCrystal;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSmallRustCrystal * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSmallRustCrystal * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSmallRustCrystal * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Compressed rusty dust: the same base amount as the small crystal, but 120
                    // seconds per item.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rustydust-compressed")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountCompressedRustyDust;
                        int essenceTimeToUse = this.EssenceGenerateTimeCompressedRustyDust;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountCompressedRustyDust * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountCompressedRustyDust * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountCompressedRustyDust * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Rift charge: a base of 24 essence every 90 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("riftcharge")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountRiftCharge;
                        int essenceTimeToUse = this.EssenceGenerateTimeRiftCharge;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRiftCharge * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRiftCharge * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountRiftCharge * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Soul shard: a base of 250 essence every 120 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("soulshard-normal")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountSoulShard;
                        int essenceTimeToUse = this.EssenceGenerateTimeSoulShard;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSoulShard * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSoulShard * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountSoulShard * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Large rust crystal item: a base of 32 becomes 64, 53 or 42 by tier, every
                    // 300 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-large-up")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountLargeRustCrystal;
                        int essenceTimeToUse = this.EssenceGenerateTimeLargeRustCrystal;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountLargeRustCrystal * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountLargeRustCrystal * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountLargeRustCrystal * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Primordial fragment: a base of 20 essence every 60 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("primordialfragment")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountNeutralPrimordialFragment;
                        int essenceTimeToUse = this.EssenceGenerateTimeNeutralPrimordialFragment;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Rusty gear: a base of 100 essence every 180 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("gear-rusty")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountNeutralRustyGear;
                        int essenceTimeToUse = this.EssenceGenerateTimeNeutralRustyGear;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralRustyGear * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralRustyGear * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralRustyGear * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Temporal gear: the largest base amount, 900 essence, taking 480 seconds per
                    // item.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("gear-temporal")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountNeutralTemporalGear;
                        int essenceTimeToUse = this.EssenceGenerateTimeNeutralTemporalGear;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }

                    // Artifact core: a base of 300 essence every 300 seconds.
                    if ((this.inventory[this.SlotFuel].Empty == false && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("artifactcore-normal")))
                    {
                        int essenceAmountToUse = this.EssenceGenerateAmountNeutralArtifactCore;
                        int essenceTimeToUse = this.EssenceGenerateTimeNeutralArtifactCore;

                        if (EssenceGenerationModifier() >= 3)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 2.0f);
                        }
                        else if (EssenceGenerationModifier() >= 2)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 1.66f);
                        }
                        else if (EssenceGenerationModifier() >= 1)
                        {
                            essenceAmountToUse = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 1.33f);
                        }
                        // else we use default since no upgrades

                        this.EssenceProcessingTimeMax = essenceTimeToUse;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            ConsumeItemInputToCreateEssence(dt, essenceAmountToUse);
                        }
                        else
                        {
                            ResetEssenceAndItemInfo();
                        }
                    }
                }

                // This final server-side clamp keeps the pool from exceeding its maximum, whatever
                // added to it during the tick.
                if (this.StoredEssenceCurrent > this.StoredEssenceMax)
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                }
            }
        }

        /// <summary>
        /// Client only, once a second. The counter advances only while Interact has started it. On
        /// the eleventh tick (counter 11 &gt; 10) the highlights are cleared and the countdown
        /// stops and resets.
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
                    ClearObeliskHighlights(capi.World.Player);
                    CanSeeMissingBlocks = false;
                }
                IsTimerForHighlightResetRunning = false;
                TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// Every ten seconds the server rechecks the rune rings. It then visits every block in a
        /// 5×3×5 box centred on the obelisk (x and z ±2, y ±1) and passes each one to
        /// checkForCrystalsTickAccumulation.
        /// </summary>
        private void OnGameTickAccumulateRustCrystalTicks(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (Api.World.Side.IsClient())
            {
                return;
            }

            // SERVER SIDE ONLY BEYOND THIS POINT
            this.RunNexusUpgradeCheckRunes(Api.World, Pos);

            // Nothing is walked while BlockAccess is null.
            if (this.BlockAccess != null)
            {
                BlockPos caPosMin = Pos.AddCopy(-2, -1, -2);
                BlockPos caPosMax = Pos.AddCopy(2, 1, 2);
                this.BlockAccess.Begin();
                this.BlockAccess.WalkBlocks(caPosMin, caPosMax, checkForCrystalsTickAccumulation, false);
            }
        }

        /// <summary>
        /// Every half second the server finds living players around the block centre. With nobody
        /// in range and no completed rune rings it returns before the rune check. Otherwise, when the rune rings are complete,
        /// the search is repeated with RustSicknessRangeWithRunes and that result replaces the
        /// first.
        /// </summary>
        private void OnTickDebuffRustSickness(float dt)
        {
            Vec3d centerPos = Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);
            Entity[] entities = Api.World.GetEntitiesAround(centerPos, RustSicknessRange, RustSicknessRange, e => e is EntityPlayer && e.Alive);
            if (entities.Length == 0 && !CurrentUpgradeRunes)
            {
                return;
            }

            this.RunNexusUpgradeCheckRunes(Api.World, Pos);
            if (CurrentUpgradeRunes)
            {
                entities = Api.World.GetEntitiesAround(centerPos, RustSicknessRangeWithRunes, RustSicknessRangeWithRunes, e => e is EntityPlayer && e.Alive);
            }

            if (entities != null)
            {
                string tempBehaviorDebuffName = ESpellNames.rustsickness.ToString();

                for (int i = 0; i < entities.Count(); i++)
                {
                    var tempEntity = entities.GetValue(i) as Entity;

                    if (tempEntity is EntityPlayer)
                    {
                        EntityPlayer entityplayer = tempEntity as EntityPlayer;

                        bool isRustSicknessActive = StatusEffects.IsEffectActive(entityplayer, tempBehaviorDebuffName);
                        long ticksToCheck = StatusEffects.GetEffectRemainingMilliseconds(entityplayer, tempBehaviorDebuffName);

                        // The debuff is applied when it is not active or has under 5000 ms left,
                        // so it is renewed as it runs low rather than on every half-second tick.
                        if (!isRustSicknessActive || ticksToCheck < 5000)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, entityplayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves up to LacrimaTransferAmount each second between the pool and the stored-essence
        /// attribute of the slot 1 item. An item without the attribute is only set to 0 on this
        /// tick, so transfers start on the next one.
        /// </summary>
        private void OnTickLacrimaTransfer(float dt)
        {
            if (inventory[SlotLacrima].Empty)
            {
                return;
            }

            ItemStack lacrimaInSlot = inventory[SlotLacrima].Itemstack;

            // Initialize stored essence if not present
            if (!lacrimaInSlot.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                lacrimaInSlot.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                inventory[SlotLacrima].MarkDirty();
                return;
            }

            // Storage mode fills the item. The amount is the smallest of the per-tick amount, the
            // item's remaining room under the configured maximum, and the pool. With 30 room and
            // 500 in the pool, 30 moves.
            if (IsInLacrimaStorageMode)
            {
                int currentLacrimaEssence = lacrimaInSlot.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int lacrimaCapacity = DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE - currentLacrimaEssence;

                // Transfer from obelisk to lacrima
                int transferAmount = Math.Min(LacrimaTransferAmount, lacrimaCapacity);
                transferAmount = Math.Min(transferAmount, StoredEssenceCurrent);

                // Nothing is written when the result is zero or less. That covers a full item, an
                // empty pool, or a configured maximum below the item's current value.
                if (transferAmount > 0)
                {
                    lacrimaInSlot.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentLacrimaEssence + transferAmount);
                    StoredEssenceCurrent -= transferAmount;
                    inventory[SlotLacrima].MarkDirty();
                    this.MarkDirty(true);
                }
            }
            // Otherwise the item drains into the obelisk. The amount is the smallest of the
            // per-tick amount, the pool's free room, and the item's stored essence. With the pool
            // 40 below its maximum and 250 in the item, 40 moves. The mode cannot change between
            // the two checks, so only one of them runs.
            if (!IsInLacrimaStorageMode)
            {
                int currentLacrimaEssence = lacrimaInSlot.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int obeliskCapacity = StoredEssenceMax - StoredEssenceCurrent;

                // Transfer from lacrima to obelisk
                int transferAmount = Math.Min(LacrimaTransferAmount, obeliskCapacity);
                transferAmount = Math.Min(transferAmount, currentLacrimaEssence);

                if (transferAmount > 0)
                {
                    lacrimaInSlot.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentLacrimaEssence - transferAmount);
                    StoredEssenceCurrent += transferAmount;
                    inventory[SlotLacrima].MarkDirty();
                    this.MarkDirty(true);
                }
            }
        }

        /// <summary>
        /// Called after the timer has been advanced. When the timer reaches the item's time, one
        /// item is taken from the fuel slot, its essence is added up to the maximum, and the timer
        /// restarts at zero, dropping any overshoot. The block is marked dirty on every call.
        /// </summary>
        private void ConsumeItemInputToCreateEssence(float dt, int essenceamountIn)
        {
            if (this.EssenceProcessingTimeCurrent >= this.EssenceProcessingTimeMax)
            {
                inventory[this.SlotFuel].TakeOut(1);
                inventory[this.SlotFuel].MarkDirty();
                this.StoredEssenceCurrent = Math.Min(this.StoredEssenceCurrent + essenceamountIn, this.StoredEssenceMax);
                this.EssenceProcessingTimeCurrent = 0;
            }
            this.MarkDirty(true);
        }

        /// <summary>
        /// Zeroes both timer values, but only when a maximum is set, so an already idle obelisk is
        /// not marked dirty on each call.
        /// </summary>
        private void ResetEssenceAndItemInfo()
        {
            if (this.EssenceProcessingTimeMax > 0)
            {
                this.EssenceProcessingTimeCurrent = 0;
                this.EssenceProcessingTimeMax = 0;
                this.MarkDirty(true);
            }
        }

        /// <summary>
        /// Server only. Counts magic rune blocks in the 3×3 layer at the obelisk's height and in
        /// the 3×3 layer below. Eight or more in either layer sets CurrentUpgradeRunes; otherwise
        /// it is cleared. The flag and a redraw are written only when the value changes. The return
        /// value is always false, and every caller ignores it.
        /// </summary>
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    BlockPos rngPosMin;
                    BlockPos rngPosMax;
                    int countrunes;

                    // The first layer includes the obelisk's own position, so eight runes there
                    // means a full ring around it.
                    rngPosMin = pos.AddCopy(-1, 0, -1);
                    rngPosMax = pos.AddCopy(1, 0, 1);
                    countrunes = 0;

                    this.BlockAccess.Begin();
                    this.BlockAccess.WalkBlocks(rngPosMin, rngPosMax, (block, x, y, z) =>
                    {
                        // Air (id 0) is skipped before the type test.
                        if (block.Id == 0)
                        {
                            return;
                        }

                        if (block is BlockMagicRuneRM)
                        {
                            countrunes += 1;
                        }
                    }, false);

                    BlockPos rngPosMin2;
                    BlockPos rngPosMax2;
                    int countrunes2 = 0;

                    rngPosMin2 = pos.AddCopy(-1, -1, -1);
                    rngPosMax2 = pos.AddCopy(1, -1, 1);
                    countrunes2 = 0;

                    this.BlockAccess.Begin();
                    this.BlockAccess.WalkBlocks(rngPosMin2, rngPosMax2, (block, x, y, z) =>
                    {
                        if (block.Id == 0)
                        {
                            return;
                        }

                        if (block is BlockMagicRuneRM)
                        {
                            countrunes2 += 1;
                        }
                    }, false);

                    if (countrunes >= 8)
                    {
                        if (!this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = true;
                            this.MarkDirty(true);
                        }
                    }
                    else if (countrunes2 >= 8)
                    {
                        if (!this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = true;
                            this.MarkDirty(true);
                        }
                    }
                    else
                    {
                        if (this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = false;
                            this.MarkDirty(true);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Server only. A tier requires all four corner code paths to contain the same tier word
        /// and all four blocks to be runestones: mastercraft gives 3, advanced 2 and basic 1. Any
        /// other arrangement clears CurrentUpgradeCap. Writes use MarkDirty(false), which syncs the
        /// value without a redraw. Returns the tier found on this call, or 0 on the client.
        /// </summary>
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            int capamount = 0;
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    BlockPos runestoneone = pos.AddCopy(-2, 2, -2);
                    BlockPos runestonetwo = pos.AddCopy(2, 2, 2);
                    BlockPos runestonethree = pos.AddCopy(-2, 2, 2);
                    BlockPos runestonefour = pos.AddCopy(2, 2, -2);
                    
                    int countBasicRunestones = 0;
                    int countAdvancedRunestones = 0;
                    int countMasterCraftRunestones = 0;

                    // Tiers are tested from highest to lowest, so corners that all match
                    // mastercraft never reach the advanced or basic checks.
                    if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)) is BlockRunestoneRM) { countMasterCraftRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)) is BlockRunestoneRM) { countMasterCraftRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)) is BlockRunestoneRM) { countMasterCraftRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)) is BlockRunestoneRM) { countMasterCraftRunestones++; }

                        if (countMasterCraftRunestones >= 4)
                        {
                            capamount = 3;
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = capamount;
                                this.MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty(false);
                            }
                        }
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)).Code.Path.Contains("advanced"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)) is BlockRunestoneRM) { countAdvancedRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)) is BlockRunestoneRM) { countAdvancedRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)) is BlockRunestoneRM) { countAdvancedRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)) is BlockRunestoneRM) { countAdvancedRunestones++; }

                        if (countAdvancedRunestones >= 4)
                        {
                            capamount = 2;
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = capamount;
                                this.MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty(false);
                            }
                        }
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)).Code.Path.Contains("basic"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestoneone.X, runestoneone.Y, runestoneone.Z, Pos.dimension)) is BlockRunestoneRM) { countBasicRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonetwo.X, runestonetwo.Y, runestonetwo.Z, Pos.dimension)) is BlockRunestoneRM) { countBasicRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonethree.X, runestonethree.Y, runestonethree.Z, Pos.dimension)) is BlockRunestoneRM) { countBasicRunestones++; }
                        if (world.BlockAccessor.GetBlock(new BlockPos(runestonefour.X, runestonefour.Y, runestonefour.Z, Pos.dimension)) is BlockRunestoneRM) { countBasicRunestones++; }

                        if (countBasicRunestones >= 4)
                        {
                            capamount = 1;
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = capamount;
                                this.MarkDirty(false);
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty(false);
                            }
                        }
                    }
                    else
                    {
                        if (this.CurrentUpgradeCap > 0)
                        {
                            this.CurrentUpgradeCap = 0;
                            this.MarkDirty(false);
                        }
                    }
                }
            }
            return capamount;
        }

        public bool IsCurrentlyGeneratingEssence()
        {
            bool setReturn = true;
            return setReturn;
        }

        /// <summary>
        /// Returns the runestone tier, from 0 to 3. OnGameTickGenerateEssence compares it against
        /// 3, 2 and 1 to choose the fuel multiplier.
        /// </summary>
        public int EssenceGenerationModifier()
        {
            int modifier = 0;
            return this.CurrentUpgradeCap + modifier;
        }

        /// <summary>
        /// Sends the message only from the client side; on the server the call does nothing.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }

        /// <summary>
        /// Closes and disposes the client dialog and clears the reference, so later slot changes
        /// stop writing to it.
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

        /// <summary>
        /// Seeds a synced tree with the current essence and timer so that the dialog opens with
        /// current values. The dialog is kept in clientDialog so that later updates reach it.
        /// </summary>
        private GuiDialogBlockEntity CreateInventoryDialog()
        {
            SyncedTreeAttribute tree = new SyncedTreeAttribute();
            SetDialogValues(tree);
            clientDialog = new GuiDialogStationObeliskRM(DialogTitle, this, Inventory, Pos, tree, Api as ICoreClientAPI);
            return clientDialog;
        }

        /// <summary>
        /// Builds the same obelisk dialog as CreateInventoryDialog; the right-click branches differ
        /// only in which factory they pass.
        /// </summary>
        private GuiDialogBlockEntity CreateResonatorCasterDialog()
        {
            SyncedTreeAttribute tree = new SyncedTreeAttribute();
            SetDialogValues(tree);
            clientDialog = new GuiDialogStationObeliskRM(DialogTitle, this, Inventory, Pos, tree, Api as ICoreClientAPI);
            return clientDialog;
        }

        /// <summary>
        /// Called for each block in the crystal box. Only rust crystals that are not unstable take
        /// part, and each is processed with odds of 51 in 100: Next(1, 101) gives 1 to 100, and
        /// values from 50 to 100 pass.
        /// </summary>
        private void checkForCrystalsTickAccumulation(Block block, int x, int y, int z)
        {
            if (block.Id == 0)
            {
                return;
            }

            if (block is BlockElementalCrystalRM)
            {
                if (block.Code.Path.Contains("-rust-") && !block.Code.Path.Contains("-unstable-"))
                {
                    int chance = this.Api.World.Rand.Next(1, 101);
                    if (chance >= 50)
                    {
                        if (block.Code.Path.Contains("-small-"))
                        {
                            // With enough essence in the pool, the crystal's counter goes up by
                            // one. The cost is taken only when the counter was already at or past
                            // the crystal's maximum, so filling up is free and each further tick
                            // at that level costs essence. Example: with a maximum of 3 and the
                            // counter at 3, 50 essence is taken and the counter becomes 4.
                            if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForSmall)
                            {
                                if (this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) is BlockEntityElementalCrystalRM tempEntityCache)
                                {
                                    if (tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral >= tempEntityCache.MaxTicksForConvertingToElementalCrystal)
                                    {
                                        this.StoredEssenceCurrent = this.StoredEssenceCurrent - this.EssenceCostForRustCrystalTickForSmall;
                                        this.MarkDirty(true);
                                    }

                                    tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral++;
                                    tempEntityCache.MarkDirty(true);
                                }
                            }
                            else
                            {
                                // Without enough essence, the crystal's counter falls back to
                                // zero, so progress is lost rather than paused.
                                if (this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) is BlockEntityElementalCrystalRM tempEntityCache)
                                {
                                    if (tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                                    {
                                        tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral = 0;
                                        tempEntityCache.MarkDirty(true);
                                    }
                                }
                            }
                        }

                        // Large crystals follow the same rules with the larger cost. A path naming
                        // both small and large would run both blocks.
                        if (block.Code.Path.Contains("-large-"))
                        {
                            if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForLarge)
                            {
                                if (this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) is BlockEntityElementalCrystalRM tempEntityCache)
                                {
                                    if (tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral >= tempEntityCache.MaxTicksForConvertingToElementalCrystal)
                                    {
                                        this.StoredEssenceCurrent = this.StoredEssenceCurrent - this.EssenceCostForRustCrystalTickForLarge;
                                        this.MarkDirty(true);
                                    }

                                    tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral++;
                                    tempEntityCache.MarkDirty(true);
                                }
                            }
                            else
                            {
                                if (this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, Pos.dimension)) is BlockEntityElementalCrystalRM tempEntityCache)
                                {
                                    if (tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                                    {
                                        tempEntityCache.TickerForConvertingToElementalCrystalUsingNeutral = 0;
                                        tempEntityCache.MarkDirty(true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
