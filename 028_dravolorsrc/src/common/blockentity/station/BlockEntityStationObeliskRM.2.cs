/*
 * Runs an essence-producing block. It burns fuel items from slot 0 into a stored essence pool,
 * lets a lacrima item in slot 1 pull from or push into that pool, and spends the pool to advance
 * nearby rust crystals. Server tick listeners handle fuel burning, crystal growth, lacrima
 * transfer and rust sickness, while client listeners drive sound, animation and multiblock
 * highlight timeouts. Two server checks rescan the surrounding blocks on the ticks that call them.
 * A ring of magic runes sets CurrentUpgradeRunes, which widens the sickness search, and four
 * runestone corners set CurrentUpgradeCap, which scales each fuel payout. State is saved by
 * ToTreeAttributes and read back by FromTreeAttributes, whose keys SetDialogValues mirrors for the
 * client dialog, and breaking the block unlinks a connected arclight furnace, oculus core or
 * gateway core station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Server.Network;
using Vintagestory.ServerMods;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.blockentity.crystal;
using dravolor.src.common.crystal;
using dravolor.src.common.item;
using dravolor.src.common.item.losts;
using dravolor.src.common.item.tool;
using dravolor.src.common.slot;
using dravolor.src.common.slot.obelisk;
using dravolor.src.common.slot.station;
using dravolor.src.system;
using dravolor.src.system.capabilities;
using dravolor.src.system.difficulties;
using dravolor.src.system.enums;
using dravolor.src.system.lab;
using dravolor.src.system.lang;
using dravolor.src.system.load;
using dravolor.src.system.traits;



namespace dravolor.src.common.blockentity.station
{
    //================================
    public class BlockEntityStationObeliskRM : BEMSEssenceProviderRM
    {
        //================================
        public static string NAME { get; } = "BlockEntityStationObeliskRM";
        /// <summary>
        /// These keys store the essence and the burn timer, both in the saved tree and in the
        /// dialog's synced tree. The key in NexusStoredEssenceMaxTextOnly holds the current amount,
        /// StoredEssenceCurrent, not the maximum. StoredEssenceMax itself is never written to the
        /// tree; it comes from the constructor on every load.
        /// </summary>
        protected string NexusStoredEssenceMaxTextOnly { get; } = "blockentity-nexus-storedessencemax_rm";
        protected string NexusInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string NexusInputItemProcessingTimeCurrentTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
        /// <summary>
        /// This is the prefix of the inventory id. Initialize appends the block position, so each
        /// obelisk gets its own id, for example obeliskinventoryid-100/64/-20 for a block at X 100,
        /// Y 64, Z -20.
        /// </summary>
        protected string ObeliskInventoryIDTextOnly { get; } = "obeliskinventoryid";
        //================================
        protected List<MultiblockStructure> msPossibleListRitual = new List<MultiblockStructure>();
        /// <summary>
        /// These are candidate structures read from the block's JSON attributes in Initialize.
        /// InteractUpgrade compares each upgrade entry against the world around the obelisk and
        /// highlights the one with the fewest incomplete blocks.
        /// </summary>
        protected List<MultiblockStructure> msPossibleListUpgrade = new List<MultiblockStructure>();
        //================================
        public int SlotFuel = 0;
        /// <summary>
        /// These are slot indexes into the two-slot inventory. The constructor's slot factory turns
        /// index 0 into an ItemSlotObeliskFuel and index 1 into an
        /// ItemSlotEssenceGeneratorLacrimaNeutral, and the tick handlers reach the fuel and the
        /// lacrima through these fields.
        /// </summary>
        public int SlotLacrima = 1;
        /// <summary>
        /// When true, essence moves from the store into the lacrima (pull). When false, it moves
        /// from the lacrima into the store (push). OnTickLacrimaTransfer reads it once per second,
        /// and it is saved and loaded with the block.
        /// </summary>
        public bool IsInLacrimaStorageMode { get; set; }
        //================================
        public float EssenceProcessingTimeCurrent { get; set; }
        /// <summary>
        /// Current holds the seconds of burning accumulated on the present fuel item, and Max holds
        /// the burn time of that fuel type. Each generation tick adds dt to Current; when it
        /// reaches Max, one item is consumed and Current returns to 0. Both are 0 when idle, and
        /// GetBlockInfo shows its working lines while Current is above 0.
        /// </summary>
        public float EssenceProcessingTimeMax { get; set; }
        //================================
        public int EssenceGenerateAmountRustyDust = 2;
        /// <summary>
        /// Each fuel type has a payout per consumed item and a count of burning seconds needed to
        /// earn it. For example, rusty dust gives 2 essence after 15 seconds, and a temporal gear
        /// gives 900 after 480 seconds. The payout is scaled by the runestone tier before it is
        /// added.
        /// </summary>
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
        /// RunNexusUpgradeCheckRunes sets this when either 3 × 3 layer at or just below the obelisk
        /// holds at least 8 magic runes. While it is true, the rust sickness search uses the wider
        /// range and the tooltip drops its hint about surrounding the block with runes.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }
        /// <summary>
        /// This is the runestone tier from RunNexusUpgradeCheckCap: 0 without a full set of
        /// corners, otherwise 1 to 3. EssenceGenerationModifier returns it unchanged, and it picks
        /// the payout multiplier.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }
        /// <summary>
        /// This is the single essence pool. Fuel adds to it, crystal growth and lacrima pull take
        /// from it, and lacrima push adds to it. The non-admin generation tick clamps it to
        /// StoredEssenceMax at its end.
        /// </summary>
        public int StoredEssenceCurrent { get; set; }
        public int StoredEssenceMax { get; set; }
        /// <summary>
        /// This is the largest amount one lacrima tick moves in either direction, 25 by default.
        /// With the one-second listener, a lacrima therefore fills or drains at most 25 per second.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }
        //================================
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        /// <summary>
        /// Essence is charged per rust crystal growth step according to crystal size. Initialize
        /// sets small and medium to 50 and large to 500 each time it runs, and these values are not
        /// saved.
        /// </summary>
        public int EssenceCostForRustCrystalTickForMedium { get; set; }
        public int EssenceCostForRustCrystalTickForLarge { get; set; }
        //================================
        public bool IsTimerForHighlightResetRunning { get; set; }
        /// <summary>
        /// This is the highlight timeout. InteractUpgrade starts it at 0, and OnGameTickHighlights
        /// raises it once per second on the client, then clears the highlighted structure and stops
        /// once it passes 10.
        /// </summary>
        public int TimerForHighlightReset { get; set; }
        //================================
        //================================
        public long lastOwnPlayerCollideMs { get; private set; }
        /// <summary>
        /// Position of the one station this provider is linked to, or null. It is listed in the
        /// tooltip, written to both trees, and used on removal and breaking to send a disconnect
        /// effect to that station and clear its link.
        /// </summary>
        public Vec3i LeylineBlockPosConnectedStation1 { get; set; }
        /// <summary>
        /// The generation and crystal ticks set this to the world's elapsed milliseconds each time
        /// they run.
        /// </summary>
        public long lastEntityCollideMs { get; private set; }
        //================================
        public MagicalTraitsRM MagicalTraitRM;
        public float CurrentEssenceGenerationModifier { get; set; }
        //================================
        private GuiDialogStationObeliskRM clientDialog;
        public override string InventoryClassName => "StationObeliskContents";
        //================================
        public virtual string DialogTitle => Lang.Get("Obelisk");
        /// <summary>
        /// This is null when the block has no animatable behavior, so Initialize starts the
        /// animator only when the behavior is present.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        //================================
        public BlockEntityStationObeliskRM()
        {
            // The inventory holds two slots, fuel and lacrima. StoredEssenceMax is set only here
            // and is not loaded from the tree, so every obelisk caps at 10000.
            // LacrimaTransferAmount is likewise fixed at 25.
            MaxSlots = 2;
            this.StoredEssenceMax = 10000;
            this.LacrimaTransferAmount = 25;
            //================================
            this.IsTimerForHighlightResetRunning = false;
            this.TimerForHighlightReset = 0;
            //================================
            this.MagicalTraitRM = new MagicalTraitsRM("none");
            //================================
            inventory = new InventoryGeneric(MaxSlots, null, null, (id, inv) =>
            {
                // The slot factory picks the slot class by index, so index 0 accepts only what
                // ItemSlotObeliskFuel allows and index 1 only what the lacrima slot allows. The
                // plain ItemSlot branch covers any index above 1, which MaxSlots of 2 does not
                // create.
                if (id == this.SlotFuel)
                {
                    return new ItemSlotObeliskFuel(inv);
                }
                else if (id == this.SlotLacrima)
                {
                    return new ItemSlotEssenceGeneratorLacrimaNeutral(inv);
                }
                else
                {
                    return new ItemSlot(inv);
                }
            });
            // Slot changes reset the burn timer when the fuel slot empties and refresh an open
            // dialog. Closing the inventory clears highlights, disposes the dialog and marks the
            // chunk for saving.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += new OnInventoryClosedDelegate(this.OnInventoryClosed);
            inventory.OnInventoryOpened += new OnInventoryOpenedDelegate(this.OnInvOpened);
        }
        //================================
        // Called when placed in-game as well as when the block entity is loaded from chunk data
        public override void Initialize(ICoreAPI api)
        {
            // base.Initialize runs first so Api and the block's behaviors are available below.
            // capi is set only on the client and stays null on the server.
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            // The inventory needs its position and a position-based id before LateInitialize
            // resolves it against the world, so these two lines must keep their order.
            inventory.Pos = Pos;
            inventory.LateInitialize($"{ObeliskInventoryIDTextOnly}-" + this.Pos.X + "/" + this.Pos.Y + "/" + this.Pos.Z, api);

            this.EssenceCostForRustCrystalTickForSmall = 50;
            this.EssenceCostForRustCrystalTickForMedium = 50;
            this.EssenceCostForRustCrystalTickForLarge = 500;

            //placed in obelisk from attributes in json
            if (Block.Attributes != null)
            {
                // Each JSON entry becomes a MultiblockStructure prepared with InitForUse(0) and is
                // appended to its list. Both arrays are read only when the block has attributes,
                // and each Initialize call appends to the lists again.
                foreach (JsonObject obj in Block.Attributes["multiblockStructuresCaps-Ritual"].AsArray())
                {
                    MultiblockStructure ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    this.msPossibleListRitual.Add(ms);
                }

                foreach (JsonObject obj in Block.Attributes["multiblockStructuresCaps-Upgrade"].AsArray())
                {
                    MultiblockStructure ms = obj.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0);
                    this.msPossibleListUpgrade.Add(ms);
                }
            }
            // Generation runs every 1000 ms and crystal growth every 10000 ms after a 150 ms
            // delay. Both are registered on both sides and return early on the client where
            // needed. Lacrima transfer (1000 ms) and rust sickness (500 ms after a 1000 ms delay)
            // run only on the server, and the highlight timeout (1000 ms) runs only on the client.
            this.RegisterGameTickListener(OnGameTickGenerateEssence, 1000);
            this.RegisterGameTickListener(OnGameTickAccumulateRustCrystalTicks, 10000, 150);

            if (api.World.Side.IsServer())
            {
                this.RegisterGameTickListener(OnTickLacrimaTransfer, 1000);
                this.RegisterGameTickListener(OnTickDebuffRustSickness, 500, 1000);
            }

            if (api.World.Side.IsClient())
            {
                this.RegisterGameTickListener(OnGameTickHighlights, 1000);
            }

            // The animator and the looping sound are set up only on the client. The sound is
            // loaded at half volume with a range of 2 and is not disposed when it finishes, which
            // is why OnBlockRemoved and OnBlockUnloaded dispose it.
            if (api.World.Side == EnumAppSide.Client)
            {
                if (animUtil != null)
                {
                    // The animator gets the Y rotation from the block's shape so that the
                    // animation turns with the placed block.
                    float rotY = base.Block.Shape.rotateY;
                    //init animations
                    animUtil?.InitializeAnimator("obelisk", null, null, new Vec3f(0f, rotY, 0f));
                }
                //registertranslocatingSound on station
                this.translocatingSound = (api as ICoreClientAPI).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = this.Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = 0.5f,
                    Range = 2
                });
            }
        }
        //================================
        // Called ingame when a player looks at block and holds info tool in hand
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // A player without the magic-unlocked flag sees only one message and none of the
            // details. The flag must both exist and be true.
            if (!(forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }

            base.GetBlockInfo(forPlayer, dsc);

            if (this.Block != null)
            {
                // countMagicStation can only be 0 or 1, because one linked position is kept. At 1
                // the line gets the full marker appended.
                int countMagicStation = 0;
                if (this.LeylineBlockPosConnectedStation1 != null) { countMagicStation++; }
                if (countMagicStation == 1)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + countMagicStation + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + countMagicStation);
                }
                dsc.AppendLine("================================");
                // Sneaking while looking adds the linked station's name, distance and shown
                // position through AddLeylineInfoToInfoBox.
                if (forPlayer.Entity.Controls.Sneak)
                {
                    if (countMagicStation > 0)
                    {
                        this.AddLeylineInfoToInfoBox(this.LeylineBlockPosConnectedStation1, dsc);
                        dsc.AppendLine("================================");
                    }
                }
                //================================
                string[] infoOn = new string[] { Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-1"), Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-2"), Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-3") };
                // The idle set of three lines is replaced by the working set while a burn is in
                // progress, that is, while the timer is above 0.
                if (this.EssenceProcessingTimeCurrent > 0.0f)
                {
                    infoOn = new string[] { Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1"), Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2"), Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3") };
                }
                // One line is shown, chosen by whole seconds of world time modulo 3, so the text
                // cycles as the tooltip refreshes. At 7,500 ms, 7 % 3 = 1 picks the second line.
                dsc.AppendLine(infoOn[(int)(this.Api.World.ElapsedMilliseconds / 1000f) % 3]);
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", this.StoredEssenceCurrent, this.StoredEssenceMax));
                dsc.AppendLine("================================");
                //================================
                if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap == 0)
                {
                    IPlayer thisPlayer = capi.World.Player;
                    // These hints are shown only on the client, where capi is set. With tier 0 the
                    // two runestone placement lines appear, and with any tier above 0 the third
                    // message appears instead.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));
                    dsc.AppendLine("================================");
                }
                if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap > 0)
                {
                    IPlayer thisPlayer = capi.World.Player;
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));
                    dsc.AppendLine("================================");
                }
                // This line is shown until the rune check has found 8 runes in one of its two
                // layers.
                if (!this.CurrentUpgradeRunes)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-surroundwithmagicrunes"));
                    dsc.AppendLine("================================");
                }
            }
        }
        //================================
        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            // Nothing is written for a null position.
            if (posIn != null)
            {
                // This line shows the placed block's localized name and the straight-line distance
                // from the obelisk, rounded to one decimal.
                dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(this.Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z)).GetPlacedBlockName(this.Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z))) + " ]</font> " + Math.Round(posIn.DistanceTo(this.Pos.AsVec3i), 1) + "m");
                // X and Z are shown relative to the map centre by subtracting half the map size.
                // With MapSizeX 1024000, a block at X 512100 is shown as 100; Y is shown as
                // stored.
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - this.Api.World.BlockAccessor.MapSizeX / 2) + ", " + posIn.Y + ", " + (posIn.Z - this.Api.World.BlockAccessor.MapSizeZ / 2) + "</font>");
            }
        }
        //================================
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            // The inventory is read from the "inventory" subtree that ToTreeAttributes writes.
            base.FromTreeAttributes(tree, worldForResolving);
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // Api is null when this runs before Initialize, and AfterBlocksLoaded is skipped in
            // that case.
            if (Api != null) {
                inventory.AfterBlocksLoaded(Api.World);
            }
            //================================
            this.IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            //================================
            this.EssenceProcessingTimeCurrent = tree.GetFloat(this.NexusInputItemProcessingTimeCurrentTextOnly, 0.0f); //tick counter 
            this.EssenceProcessingTimeMax = tree.GetFloat(this.NexusInputItemProcessingTimeMaxTextOnly, 0.0f); //tick countermax
            //================================
            this.CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            // A missing key falls back to false or 0, so a tree without these entries loads as an
            // idle block with no runes and tier 0.
            this.CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm", 0);
            //================================
            this.StoredEssenceCurrent = tree.GetInt(this.NexusStoredEssenceMaxTextOnly, 0); //essence counter
            // This is read unconditionally, while ToTreeAttributes writes the key only when a
            // station is linked.
            this.LeylineBlockPosConnectedStation1 = tree.GetVec3i("blockentity-nexus-leylineblockpos-station1_rm");
            //================================
            if (Api?.Side == EnumAppSide.Client)
            {
                // On the client, a received update redraws the block, and an open dialog gets the
                // new values through its synced tree.
                MarkDirty();
                if (this.clientDialog != null)
                {
                    SetDialogValues(this.clientDialog.Attributes);
                }
            }
        }
        //================================
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            // This writes the same keys FromTreeAttributes reads, with the inventory in its own
            // "inventory" subtree. StoredEssenceMax, the crystal costs and the highlight timer are
            // not written.
            base.ToTreeAttributes(tree);
            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
            //================================
            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", this.IsInLacrimaStorageMode);
            //================================
            tree.SetFloat(this.NexusInputItemProcessingTimeCurrentTextOnly, this.EssenceProcessingTimeCurrent);
            tree.SetFloat(this.NexusInputItemProcessingTimeMaxTextOnly, this.EssenceProcessingTimeMax);
            //================================
            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", this.CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", this.CurrentUpgradeCap);
            //================================
            tree.SetInt(this.NexusStoredEssenceMaxTextOnly, this.StoredEssenceCurrent);
            if (this.LeylineBlockPosConnectedStation1 != null) { tree.SetVec3i("blockentity-nexus-leylineblockpos-station1_rm", this.LeylineBlockPosConnectedStation1); }
        }
        //================================
        private void OnInvOpened(IPlayer player)
        {
        }
        //================================
        private void OnInventoryClosed(IPlayer player)
        {
            // Highlights exist only on the client, so clearing them is skipped on the server.
            if (this.Api.Side == EnumAppSide.Client)
            {
                this.msHighlighted?.ClearHighlights(this.Api.World, player);
            }

            // invDialog is disposed and set to null so the next open builds a fresh dialog.
            this.invDialog?.Dispose();
            this.invDialog = null;

            // Marking the chunk modified gets the changed contents saved. The chunk lookup may
            // return null, hence the conditional call.
            this.Api.World.BlockAccessor.GetChunkAtBlockPos(this.Pos)?.MarkModified();
        }
        //================================
        private void OnSlotModified(int slot)
        {
            this.Block = this.Api.World.BlockAccessor.GetBlock(this.Pos);
            // When the fuel slot empties, the burn timer is cleared, so the next fuel item starts
            // from 0 instead of the previous item's progress.
            if (slot == this.SlotFuel && this.inventory[slot].Empty)
            {
                this.ResetEssenceAndItemInfo();
            }
            //===============================
            if (this.Api is ICoreClientAPI && this.clientDialog != null)
            {
                // Only the client keeps a dialog, and its synced tree is refreshed with the
                // current values after every slot change.
                this.SetDialogValues(this.clientDialog.Attributes);
            }

            this.Api.World.BlockAccessor.GetChunkAtBlockPos(this.Pos)?.MarkModified();
        }
        //================================
        public int getInventoryStackLimit()
        {
            // This is a fixed limit of 64 that does not depend on the item.
            return 64;
        }
        //================================
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // The same magic-unlocked check as the tooltip applies. A locked player gets a message
            // and the click returns false.
            if (!(byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // With a resonator, proto wand, basic wand or spellcasting tool in the right hand, the
            // click returns false here and no dialog opens.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return false;
            }
            else if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap < 4 && byPlayer.Entity.Controls.Sneak)
            {
                // A sneak-click on the client toggles the upgrade highlight. A second sneak-click
                // while one is shown clears it; otherwise InteractUpgrade marks the closest
                // upgrade structure. The tiers this class sets stay at 3 or below, so the cap
                // check passes for them.
                if (this.CanSeeMissingBlocks && this.msHighlighted != null)
                {
                    this.msHighlighted?.ClearHighlights(this.Api.World, byPlayer);
                    this.msHighlighted = null;
                    this.CanSeeMissingBlocks = false;
                }
                else
                {
                    // Both branches make the same call, so what the player holds does not change
                    // the result.
                    if (this.Api.World.Side.IsClient() && !byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
                    {
                        InteractUpgrade(byPlayer, true);
                    }
                    else
                    {
                        InteractUpgrade(byPlayer, true);
                    }
                    this.CanSeeMissingBlocks = true;
                }
                // The sneak path returns false in both cases, so no dialog opens alongside the
                // highlight.
                return false;
            }
            // An empty hand toggles the dialog on the client. The server returns true without
            // building a dialog.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (this.Api.Side == EnumAppSide.Client)
                {
                    // The factory runs only when a new dialog is built. It fills a fresh synced
                    // tree through SetDialogValues and keeps the dialog in clientDialog, so later
                    // slot changes and server updates can refresh it.
                    toggleInventoryDialogClient(byPlayer, () => { var t = new SyncedTreeAttribute(); SetDialogValues(t); return clientDialog = new GuiDialogStationObeliskRM(DialogTitle, this, Inventory, Pos, t, Api as ICoreClientAPI); });
                }
                return true;
            }
            // Any other held item that reached this point also toggles the dialog and returns
            // true.
            if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                if (this.Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, () => { var t = new SyncedTreeAttribute(); SetDialogValues(t);return clientDialog = new GuiDialogStationObeliskRM(DialogTitle, this, Inventory, Pos, t, Api as ICoreClientAPI); });
                }
                return true;
            }
            return false;
        }
        //================================
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            // This writes the stored essence, burn timer and linked position under the same keys
            // as the saved tree, so the dialog reads the same names. The linked position is
            // written only when it is set.
            dialogTree.SetInt(this.NexusStoredEssenceMaxTextOnly, this.StoredEssenceCurrent);
            dialogTree.SetFloat(this.NexusInputItemProcessingTimeCurrentTextOnly, this.EssenceProcessingTimeCurrent);
            dialogTree.SetFloat(this.NexusInputItemProcessingTimeMaxTextOnly, this.EssenceProcessingTimeMax);
            if (this.LeylineBlockPosConnectedStation1 != null) { dialogTree.SetVec3i("blockentity-nexus-leylineblockpos-station1_rm", this.LeylineBlockPosConnectedStation1); }
        }
        //================================
        public override void OnBlockRemoved()
        {
            // Disposing the looping sound and closing the dialog keep both from outliving the
            // removed block.
            base.OnBlockRemoved();
            this.translocatingSound?.Dispose();
            //closes gui dialog
            if (this.clientDialog != null)
            {
                this.clientDialog.TryClose();
                this.clientDialog?.Dispose();
                this.clientDialog = null;
            }
            //================================
            if (this.LeylineBlockPosConnectedStation1 != null)
            {
                // The linked station gets a disconnect effect here only if a block entity still
                // exists at its position. The link on the station's side is cleared in
                // OnBlockBroken.
                BlockEntity be = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(LeylineBlockPosConnectedStation1.X, LeylineBlockPosConnectedStation1.Y, LeylineBlockPosConnectedStation1.Z));
                if (be != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, LeylineBlockPosConnectedStation1.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                }
            }
        }
        //================================
        // From BlockEntityContainer.OnBlockBroken
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Highlights are cleared for the breaking player only on the client, where they are
            // drawn.
            if (this.Api.Side == EnumAppSide.Client)
            {
                this.msHighlighted?.ClearHighlights(this.Api.World, byPlayer);
            }
            //================================
            if (this.LeylineBlockPosConnectedStation1 != null)
            {
                // The linked position is tried as each of the three station types in turn. A
                // matching station gets the disconnect effect, has its ConnectedEssenceProviderPos
                // cleared, and is marked dirty so clients see the change. Any other block entity
                // there is left untouched.
                BlockEntityStationArclightFurnaceRM blockEntityLeyline = this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationArclightFurnaceRM;
                if (blockEntityLeyline != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, LeylineBlockPosConnectedStation1.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockEntityLeyline.ConnectedEssenceProviderPos = null;
                    blockEntityLeyline.MarkDirty(true);
                }
                BlockEntityStationOculusCoreRM blockEntityLeyline2 = this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationOculusCoreRM;
                if (blockEntityLeyline2 != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, LeylineBlockPosConnectedStation1.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockEntityLeyline2.ConnectedEssenceProviderPos = null;
                    blockEntityLeyline2.MarkDirty(true);
                }
                BlockEntityStationGatewayCoreRM blockEntityLeyline3 = this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                if (blockEntityLeyline3 != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, LeylineBlockPosConnectedStation1.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockEntityLeyline3.ConnectedEssenceProviderPos = null;
                    blockEntityLeyline3.MarkDirty(true);
                }
            }
            //================================
            this.inventory.DropAll(new Vec3d(this.Pos.X, this.Pos.Y + 1, this.Pos.Z));
            base.OnBlockBroken();
        }
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            // Unloading disposes the looping sound, as removal does.
            this.translocatingSound?.Dispose();
        }
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // This runs on the client when the server sends Close. The player's inventory manager
            // closes this inventory, and any open invDialog is closed and released.
            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                var inv = (((IClientWorldAccessor)this.Api.World).Player as IPlayer).InventoryManager;
                inv.CloseInventory(Inventory);

                this.invDialog?.TryClose();
                this.invDialog?.Dispose();
                this.invDialog = null;
            }
        }
        //================================
        public bool InteractUpgrade(IPlayer byPlayer, bool preferThis)
        {
            // The highlight timer restarts here, so whatever this call highlights is cleared about
            // 11 seconds later by OnGameTickHighlights.
            this.IsTimerForHighlightResetRunning = true;
            this.TimerForHighlightReset = 0;
            // For each candidate, imissing counts the callback calls and count holds the returned
            // incomplete count. The list must hold at least one structure, because
            // count[bestIndex] is read with bestIndex 0.
            int[] imissing = new int[this.msPossibleListUpgrade.Count];
            int[] count = new int[this.msPossibleListUpgrade.Count];
            int bestIndex = 0;
            //============
            BlockPos origin = this.Pos;
            //============
            for (int i = 0; i < this.msPossibleListUpgrade.Count; i++)
            {
                int missingtemp = 0;
                // Each candidate is checked at the obelisk's own position, and the callback adds
                // one for every block it reports.
                int count2 = this.msPossibleListUpgrade[i].InCompleteBlockCount(this.Api.World, this.Pos, (Block haveBlock, AssetLocation wantLoc) => missingtemp++);
                count[i] = count2;
                imissing[i] = missingtemp;
            }
            //============
            int best = int.MaxValue;
            // The smallest incomplete count wins, and the first candidate wins on ties. For counts
            // of 3, 0 and 5, index 1 is chosen.
            for (int i = 0; i < this.msPossibleListUpgrade.Count; i++)
            {
                if (count[i] < best)
                {
                    best = count[i];
                    bestIndex = i;
                }
            }

            // With blocks still missing, the closest structure becomes msHighlighted. The client
            // then shows an error with the missing count and outlines what is incomplete, and the
            // method returns false.
            if (count[bestIndex] > 0)
            {
                msHighlighted = msPossibleListUpgrade[bestIndex];
            }

            if (count[bestIndex] > 0)
            {
                if (this.Api.Side == EnumAppSide.Client && (imissing[bestIndex] > 0))
                {
                    capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-essencegenerator-missingrunestone2", imissing[bestIndex]));
                }

                if (this.Api.Side == EnumAppSide.Client)
                {
                    this.msHighlighted.HighlightIncompleteParts(this.Api.World, byPlayer, origin);
                }
                return false;
            }
            else
            {
                // A complete structure returns true only when the active hotbar slot is empty;
                // otherwise it returns false.
                ItemSlot hand = byPlayer.InventoryManager.ActiveHotbarSlot;

                if (hand.Empty)
                {
                    return true;
                }
            }
            return false;
        }
        //================================
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            // Replacements are collected first and applied in a second loop, because changing
            // BlockNumbers while enumerating it would throw. A key for which WildCardReplace
            // returns null keeps its original code.
            Dictionary<AssetLocation, AssetLocation> replacements = new Dictionary<AssetLocation, AssetLocation>();

            foreach (var pair in ms.BlockNumbers)
            {
                AssetLocation loc = WildcardUtil.WildCardReplace(pair.Key, search, replace);
                if (loc != null) replacements.Add(pair.Key, loc);
            }

            foreach (var pair in replacements)
            {
                this.ChangeKeyInDict(ms.BlockNumbers, pair.Key, pair.Value);
            }
        }
        //============
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            // This returns false and changes nothing when oldKey is absent. Otherwise the value
            // moves to newKey and replaces any value already stored there.
            if (!dict.Remove(oldKey, out TValue value))
                return false;

            dict[newKey] = value;
            return true;
        }
        //================================
        //GAME TICKS
        //================================
        private void OnGameTickGenerateEssence(float dt) //essence ticker
        {
            this.lastEntityCollideMs = this.Api.World.ElapsedMilliseconds;
            //============
            if (this.Api.World.Side == EnumAppSide.Client)
            {
                HandleSoundClient(dt);
            }
            //============
            this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);
            // Both checks act only on the server, so on the client these calls change nothing. On
            // the server they refresh the rune flag and the runestone tier every second, before
            // the tier is read for the payouts below.
            this.RunNexusUpgradeCheckCap(this.Api.World, this.Pos);
            // While a burn is in progress, the block is marked dirty every tick so clients see the
            // timer move.
            if (this.EssenceProcessingTimeCurrent > 0)
            {
                this.MarkDirty();
            }
            //============
            if (this.Block.Code.Path.Contains("-admin-"))
            {
                // A block whose code path contains "-admin-" is refilled to the maximum every tick
                // on both sides and burns no fuel.
                if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                    this.MarkDirty();
                }
            }
            else
            {
                if (this.Api.World.Side.IsClient())
                {
                    return; //stops at server ticker
                }
                //============
                if (!this.inventory[this.SlotFuel].Empty)
                {
                    // Each fuel type is a separate check, not an else chain, and the slot is
                    // tested again every time. Once a finished item empties the stack, the later
                    // checks are skipped. The item code path must match exactly.
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rustydust"))
                    {
                        int essenceamount = this.EssenceGenerateAmountRustyDust;
                        int tickermax = this.EssenceGenerateTimeRustyDust;
                        // The payout is scaled by tier: 3 or more doubles it, 2 multiplies by 1.66
                        // and 1 by 1.33, while 0 keeps the base. The cast truncates, so rusty dust
                        // pays 4, 3, 2 and 2 for tiers 3, 2, 1 and 0.
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRustyDust * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRustyDust * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRustyDust * 1.33f);
                        }
                        // The burn time comes from the fuel type on every tick, not from anything
                        // stored with the item.
                        this.EssenceProcessingTimeMax = tickermax;
                        // Progress advances only while the store is below its maximum. A full
                        // store clears the timer through ResetEssenceAndItemInfo, so a partly
                        // burned item starts again from 0 once room frees up.
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rusticcompound"))
                    {
                        // Rustic compound pays 10 after 30 seconds, or 13 at tier 1 after
                        // truncating 10 × 1.33.
                        int essenceamount = this.EssenceGenerateAmountRusticCompound;
                        int tickermax = this.EssenceGenerateTimeRusticCompound;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRusticCompound * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRusticCompound * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRusticCompound * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-small-up"))
                    {
                        // A small rust crystal pays 16, or 21 at tier 1 after truncating 16 ×
                        // 1.33, once 45 seconds have accumulated.
                        int essenceamount = this.EssenceGenerateAmountSmallRustCrystal;
                        int tickermax = this.EssenceGenerateTimeSmallRustCrystal;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSmallRustCrystal * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSmallRustCrystal * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSmallRustCrystal * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("rustydust-compressed"))
                    {
                        // Compressed rusty dust pays the same 16 as a small crystal but needs 120
                        // seconds of burning.
                        int essenceamount = this.EssenceGenerateAmountCompressedRustyDust;
                        int tickermax = this.EssenceGenerateTimeCompressedRustyDust;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountCompressedRustyDust * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountCompressedRustyDust * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountCompressedRustyDust * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("riftcharge"))
                    {
                        int essenceamount = this.EssenceGenerateAmountRiftCharge;
                        int tickermax = this.EssenceGenerateTimeRiftCharge;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRiftCharge * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRiftCharge * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountRiftCharge * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("soulshard-normal"))
                    {
                        // A soul shard pays 250 after 120 seconds, or 500 at tier 3.
                        int essenceamount = this.EssenceGenerateAmountSoulShard;
                        int tickermax = this.EssenceGenerateTimeSoulShard;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSoulShard * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSoulShard * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountSoulShard * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-large-up"))
                    {
                        int essenceamount = this.EssenceGenerateAmountLargeRustCrystal;
                        int tickermax = this.EssenceGenerateTimeLargeRustCrystal;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountLargeRustCrystal * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountLargeRustCrystal * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountLargeRustCrystal * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("primordialfragment"))
                    {
                        int essenceamount = this.EssenceGenerateAmountNeutralPrimordialFragment;
                        int tickermax = this.EssenceGenerateTimeNeutralPrimordialFragment;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralPrimordialFragment * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("gear-rusty"))
                    {
                        int essenceamount = this.EssenceGenerateAmountNeutralRustyGear;
                        int tickermax = this.EssenceGenerateTimeNeutralRustyGear;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralRustyGear * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralRustyGear * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralRustyGear * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("gear-temporal"))
                    {
                        // A temporal gear has the largest base payout here, 900 over 480 seconds.
                        int essenceamount = this.EssenceGenerateAmountNeutralTemporalGear;
                        int tickermax = this.EssenceGenerateTimeNeutralTemporalGear;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralTemporalGear * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                    if (!this.inventory[this.SlotFuel].Empty && this.inventory[this.SlotFuel].Itemstack.Collectible.Code.Path.Equals("artifactcore-normal"))
                    {
                        // An artifact core pays 300 after 300 seconds, or 600 at tier 3 once the
                        // burn completes.
                        int essenceamount = this.EssenceGenerateAmountNeutralArtifactCore;
                        int tickermax = this.EssenceGenerateTimeNeutralArtifactCore;
                        if (!(this.EssenceGenerationModifier() < 3))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 2.0f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 2))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 1.66f);
                        }
                        else if (!(this.EssenceGenerationModifier() < 1))
                        {
                            essenceamount = (int)(this.EssenceGenerateAmountNeutralArtifactCore * 1.33f);
                        }
                        this.EssenceProcessingTimeMax = tickermax;
                        if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                        {
                            this.EssenceProcessingTimeCurrent += dt;
                            this.ConsumeItemInputToCreateEssence(dt, essenceamount);
                        }
                        else
                        {
                            this.ResetEssenceAndItemInfo();
                        }
                    }
                }
                // This clamp catches the overshoot from the last payout.
                if (this.StoredEssenceCurrent > this.StoredEssenceMax)
                {
                    // A store at 9999 that is paid 2 for rusty dust reaches 10001 and is set back
                    // to 10000, so the surplus is lost.
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                }
            }
        }
        //================================
        private void OnGameTickHighlights(float dt)
        {
            // The counter advances only after InteractUpgrade has started the timer, by one per
            // second.
            if (this.IsTimerForHighlightResetRunning)
            {
                this.TimerForHighlightReset++;
            }

            // The eleventh tick after a start clears the highlight for the local player and stops
            // the timer, roughly 11 seconds after the sneak-click.
            if (this.TimerForHighlightReset > 10)
            {
                if (this.Api.World.Side.IsClient())
                {
                    IPlayer thisPlayer = capi.World.Player;
                    this.msHighlighted?.ClearHighlights(this.Api.World, thisPlayer);
                    this.msHighlighted = null;
                }
                this.IsTimerForHighlightResetRunning = false;
                this.TimerForHighlightReset = 0;
            }
        }
        //================================
        private void OnGameTickAccumulateRustCrystalTicks(float dt) //ticker for increasing rust crystal element over time
        {
            this.lastEntityCollideMs = this.Api.World.ElapsedMilliseconds;
            //============
            if (this.Api.World.Side.IsClient())
            {
                return;//stops at server ticker
            }
            //====================
            this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);
            //================================
            if (this.BlockAccess != null)
            {
                // The search covers a 5 × 3 × 5 box around the obelisk, two blocks out on X and Z
                // and one block up and down.
                BlockPos start = this.Pos.AddCopy(-2, -1, -2);
                BlockPos end = this.Pos.AddCopy(2, 1, 2);
                this.BlockAccess.Begin();
                this.BlockAccess.WalkBlocks(start, end, (Block block, int x, int y, int z) =>
                {
                    if (block.Id == 0) { return; } //if block is air nothing else gets run in code below
                    //============
                    if (block is BlockElementalCrystalRM && block.Code.Path.Contains("-rust-") && !block.Code.Path.Contains("-unstable-"))
                    {
                        // Next(1, 101) returns 1 to 100, and 50 to 100 pass, so a qualifying
                        // crystal advances on 51 of 100 checks. With the 10-second listener, that
                        // is roughly one step every 20 seconds.
                        int doItOnRandomChance = this.Api.World.Rand.Next(1, 101);
                        if (!(doItOnRandomChance < 50))
                        {
                            // Path checks cover "-small-", "-medium-" and "-large-", each with
                            // its own cost.
                            if (block.Code.Path.Contains("-small-"))
                            {
                                // With enough essence, the crystal's counter goes up by one.
                                // Essence is charged only on steps where the counter has already
                                // reached MaxTicksForConvertingToElementalCrystal. For example,
                                // with a maximum of 5 and 120 stored, steps from 0 to 4 are free,
                                // and the step at 5 drops the store to 70 and moves the counter to
                                // 6.
                                if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForSmall)
                                {
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral >= blockEntity.MaxTicksForConvertingToElementalCrystal)
                                        {
                                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForSmall;
                                            this.MarkDirty();
                                        }
                                        blockEntity.TickerForConvertingToElementalCrystalUsingNeutral++;
                                        blockEntity.MarkDirty();
                                    }
                                }
                                else
                                {
                                    // Too little essence resets the crystal's counter to 0, so its
                                    // progress is lost rather than paused.
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                                        {
                                            blockEntity.TickerForConvertingToElementalCrystalUsingNeutral = 0;
                                            blockEntity.MarkDirty();
                                        }
                                    }
                                }
                            }
                            // Medium crystals follow the same steps at their own cost, 50 as set
                            // in Initialize.
                            if (block.Code.Path.Contains("-medium-"))
                            {
                                if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForMedium)
                                {
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral >= blockEntity.MaxTicksForConvertingToElementalCrystal)
                                        {
                                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForMedium;
                                            this.MarkDirty();
                                        }
                                        blockEntity.TickerForConvertingToElementalCrystalUsingNeutral++;
                                        blockEntity.MarkDirty();
                                    }
                                }
                                else
                                {
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                                        {
                                            blockEntity.TickerForConvertingToElementalCrystalUsingNeutral = 0;
                                            blockEntity.MarkDirty();
                                        }
                                    }
                                }
                            }
                            // Large crystals cost 500 per charged step. A store below 500
                            // therefore resets them even while small and medium crystals keep
                            // advancing.
                            if (block.Code.Path.Contains("-large-"))
                            {
                                if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForLarge)
                                {
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral >= blockEntity.MaxTicksForConvertingToElementalCrystal)
                                        {
                                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForLarge;
                                            this.MarkDirty();
                                        }
                                        blockEntity.TickerForConvertingToElementalCrystalUsingNeutral++;
                                        blockEntity.MarkDirty();
                                    }
                                }
                                else
                                {
                                    BlockEntityElementalCrystalRM blockEntity = this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityElementalCrystalRM;
                                    if (blockEntity != null)
                                    {
                                        if (blockEntity.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                                        {
                                            blockEntity.TickerForConvertingToElementalCrystalUsingNeutral = 0;
                                            blockEntity.MarkDirty();
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }
        //============
        private void OnTickDebuffRustSickness(float dt)//ticker
        {
            // The search starts from the block's centre.
            Vec3d start = this.Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);

            // Only living players match the filter, so other entities never receive the debuff
            // from here.
            Entity[] entities = this.Api.World.GetEntitiesAround(start, RustSicknessRange, RustSicknessRange, e => e is EntityPlayer && e.Alive);
            // With no living player inside the base range and no completed rune rings, the rune
            // check and the wider search are skipped.
            if (entities.Length <= 0 && !this.CurrentUpgradeRunes) { return; } //return if empty as I don't want errors if false
            // The rune flag is refreshed here, before it decides which search range applies.
            this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);
            if (this.CurrentUpgradeRunes)
            {
                // With the runes complete, the first result is replaced by a search over
                // RustSicknessRangeWithRunes.
                entities = this.Api.World.GetEntitiesAround(start, RustSicknessRangeWithRunes, RustSicknessRangeWithRunes, e => e is EntityPlayer && e.Alive);
            }
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity thisEntity = (Entity)entities.GetValue(i);
                    //============
                    if (thisEntity is EntityPlayer)
                    {
                        EntityPlayer thisPlayer = (EntityPlayer)thisEntity;
                        // The debuff is sent with 6 only when the player's timer attribute is 5 or
                        // less. A player whose timer is above 5 gets nothing this tick.
                        if (!(thisPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) > 5))
                        {
                            RMHelpers.SendPacketApplyDebuffRustSickness(6, thisPlayer);
                        }
                    }
                }
            }
        }
        //============
        private void OnTickLacrimaTransfer(float dt)
        {
            // Nothing happens while the lacrima slot is empty.
            if (this.inventory[this.SlotLacrima].Empty) { return; }
            //============
            ItemStack lac = this.inventory[this.SlotLacrima].Itemstack;
            // A lacrima without the stored-essence attribute gets it set to 0, and this tick ends
            // there. Transfers begin on the next tick.
            if (!lac.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                lac.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                this.inventory[this.SlotLacrima].MarkDirty();
            }
            else
            {
                //essence to lacrima - pull
                if (this.IsInLacrimaStorageMode)
                {
                    // The transfer is limited to the item's free room, so a lacrima at 990 of 1000
                    // receives only 10 and ends at 1000.
                    if (lac.Collectible.Code.Path.Equals("toolessencelacrima-neutral") && lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) < DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE && this.StoredEssenceCurrent > 0)
                    {
                        // Transfers move at most LacrimaTransferAmount (25 by default), limited by
                        // the receiver's free room, and only when the source holds at least that
                        // much. A remainder below 25 stays where it is.
                        if (!(this.StoredEssenceCurrent < this.LacrimaTransferAmount))
                        {
                            int amount = Math.Min(this.LacrimaTransferAmount, (int)DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE - lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0));
                            lac.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) + amount);
                            // The store loses exactly what the lacrima gained, so the combined
                            // amount stays the same.
                            this.StoredEssenceCurrent -= amount;
                            this.inventory[this.SlotLacrima].MarkDirty();
                            this.MarkDirty();
                        }
                    }
                }
                //for lacrima to essence - push
                if (!this.IsInLacrimaStorageMode)
                {
                    // Push mode runs while the store is below its maximum, and each transfer is
                    // limited to the store's free room.
                    if (lac.Collectible.Code.Path.Equals("toolessencelacrima-neutral") && lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) > 0 && this.StoredEssenceCurrent < this.StoredEssenceMax)
                    {
                        // The lacrima must hold at least LacrimaTransferAmount. At 20 with the
                        // default of 25, nothing moves.
                        if (!(lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) < this.LacrimaTransferAmount))
                        {
                            // For example, a lacrima holding 100 and a store at 9990 of 10000 give
                            // min(25, 10) = 10, leaving the lacrima at 90 and the store full.
                            int amount = Math.Min(this.LacrimaTransferAmount, this.StoredEssenceMax - this.StoredEssenceCurrent);
                            lac.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", lac.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) - amount);
                            this.StoredEssenceCurrent += amount;
                            this.inventory[this.SlotLacrima].MarkDirty();
                            this.MarkDirty();
                        }
                    }
                }
            }
        }
        //================================
        private void ConsumeItemInputToCreateEssence(float dt, int essenceamountIn)
        {
            // This is called after the timer has been advanced. Once the timer reaches the burn
            // time, one item is taken from the fuel slot, the payout is added without a clamp, and
            // the timer returns to 0. With dt near 1, rusty dust finishes on its 15th tick.
            if (this.EssenceProcessingTimeCurrent >= this.EssenceProcessingTimeMax)
            {
                this.inventory[this.SlotFuel].TakeOut(1);
                this.inventory[this.SlotFuel].MarkDirty();
                this.StoredEssenceCurrent += essenceamountIn;
                this.EssenceProcessingTimeCurrent = 0;
            }
            // The block is marked dirty on every call, whether or not an item finished.
            this.MarkDirty();
        }
        //============
        private void ResetEssenceAndItemInfo()
        {
            // This acts only when a burn time is set, so repeated calls on an idle block do not
            // mark it dirty every tick.
            if (this.EssenceProcessingTimeMax > 0)
            {
                this.EssenceProcessingTimeCurrent = 0;
                this.EssenceProcessingTimeMax = 0;
                this.MarkDirty();
            }
        }
        //================================
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            // The check runs only on the server. The client keeps whatever value it last loaded
            // from the tree.
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    // The first layer is the 3 × 3 square at the obelisk's own height, a square
                    // that includes the obelisk's position.
                    BlockPos start1 = pos.AddCopy(-1, 0, -1);
                    BlockPos end1 = pos.AddCopy(1, 0, 1);

                    int countrunes1 = 0;

                    this.BlockAccess.Begin();
                    this.BlockAccess.WalkBlocks(start1, end1, (Block block, int x, int y, int z) =>
                    {
                        if (block.Id == 0) { return; } //if block is air nothing else gets run in code below
                        //============
                        if (block is BlockMagicRuneRM)
                        {
                            countrunes1++;
                        }
                    });

                    // The second layer is the 3 × 3 square one block below.
                    BlockPos start2 = pos.AddCopy(-1, -1, -1);
                    BlockPos end2 = pos.AddCopy(1, -1, 1);

                    int countrunes2 = 0;

                    this.BlockAccess.Begin();
                    this.BlockAccess.WalkBlocks(start2, end2, (Block block, int x, int y, int z) =>
                    {
                        if (block.Id == 0) { return; } //if block is air nothing else gets run in code below
                        //============
                        if (block is BlockMagicRuneRM)
                        {
                            countrunes2++;
                        }
                    });
                    //============ magic number

                    if (!(countrunes1 < 8))
                    {
                        // Eight or more runes, out of the 9 cells in either layer, turn the flag
                        // on; fewer than 8 in both turn it off. The flag and the dirty mark change
                        // only when the value actually changes.
                        if (!this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = true;
                            this.MarkDirty();
                        }
                    }
                    else if (!(countrunes2 < 8))
                    {
                        if (!this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = true;
                            this.MarkDirty();
                        }
                    }
                    else
                    {
                        if (this.CurrentUpgradeRunes)
                        {
                            this.CurrentUpgradeRunes = false;
                            this.MarkDirty();
                        }

                    }
                }

            }
            // The result is false on every path; the callers here rely only on the change to
            // CurrentUpgradeRunes.
            return false;
        }
        //============
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            // countCap is the tier found on this call and is returned even when the stored tier is
            // left unchanged.
            int countCap = 0;
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    // The four corners checked lie two blocks up and two out diagonally: (-2, 2,
                    // -2), (2, 2, 2), (-2, 2, 2) and (2, 2, -2) from the obelisk.
                    BlockPos m1 = pos.AddCopy(-2, 2, -2);
                    BlockPos p1 = pos.AddCopy(+2, 2, +2);

                    BlockPos m2 = pos.AddCopy(-2, 2, +2);
                    BlockPos p2 = pos.AddCopy(+2, 2, -2);

                    int countCapLvl1 = 0;
                    int countCapLvl2 = 0;
                    int countCapLvl3 = 0;

                    // Tiers are tested from highest to lowest by a word in each corner's code
                    // path, and all four corners must share that word. Mixed corners fall through
                    // to the last else, which resets the tier to 0.
                    if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)).Code.Path.Contains("mastercraft") && world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)).Code.Path.Contains("mastercraft") && world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)).Code.Path.Contains("mastercraft") && world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)).Code.Path.Contains("mastercraft"))
                    {
                        // A matching word is not enough: each corner must also be a
                        // BlockRunestoneRM before the count can reach 4.
                        if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl3++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl3++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl3++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl3++;
                        }
                        //============ magic number
                        if (!(countCapLvl3 < 4))
                        {
                            countCap = 3;
                            // A detected tier is stored only while the current one is 0. A nonzero
                            // stored tier stays until a check finds no full set and resets it to
                            // 0, and the next check after that stores the new tier.
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = countCap;
                                this.MarkDirty();
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty();
                            }
                        }
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)).Code.Path.Contains("advanced") && world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)).Code.Path.Contains("advanced") && world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)).Code.Path.Contains("advanced") && world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)).Code.Path.Contains("advanced"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl2++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl2++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl2++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl2++;
                        }
                        //============ magic number
                        if (!(countCapLvl2 < 4))
                        {
                            // Four advanced runestones give tier 2, the 1.66 payout step.
                            countCap = 2;
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = countCap;
                                this.MarkDirty();
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty();
                            }
                        }
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)).Code.Path.Contains("basic"))
                    {
                        if (world.BlockAccessor.GetBlock(new BlockPos(m1.X, m1.Y, m1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl1++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl1++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(m2.X, m2.Y, m2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl1++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z)) is BlockRunestoneRM)
                        {
                            countCapLvl1++;
                        }
                        //============ magic number
                        if (!(countCapLvl1 < 4))
                        {
                            // Four basic runestones give tier 1, the 1.33 payout step.
                            countCap = 1;
                            if (this.CurrentUpgradeCap == 0)
                            {
                                this.CurrentUpgradeCap = countCap;
                                this.MarkDirty();
                            }
                        }
                        else
                        {
                            if (this.CurrentUpgradeCap > 0)
                            {
                                this.CurrentUpgradeCap = 0;
                                this.MarkDirty();
                            }
                        }
                    }
                    else
                    {
                        // Corners that share none of the three words reset any stored tier to 0.
                        if (this.CurrentUpgradeCap > 0)
                        {
                            this.CurrentUpgradeCap = 0;
                            this.MarkDirty();
                        }
                    }
                }
            }
            return countCap;
        }
        //================================
        public bool IsCurrentlyGeneratingEssence()
        {
            return true;
        }
        //============
        public int EssenceGenerationModifier()
        {
            // This returns CurrentUpgradeCap plus a local offset of 0, so with the tiers this
            // class sets it ranges from 0 to 3.
            int mod = 0;
            //============ default modifier by runes for x size block
            return this.CurrentUpgradeCap + mod;
        }
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            // The message is sent only from the client; on the server the call does nothing.
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }
        //================================
    }
}
