/*
 * Runs a Vintage Story block entity that, on the server, picks a nearby living creature while the
 * block gets little sunlight, holds it over the block and drains its health on a timer, adding
 * essence to a pool capped at StoredEssenceMax. That pool is spent on rust crystals around the
 * block and moved to or from a dark lacrima item in inventory slot 1. The rune rings and the four
 * corner blocks checked each second set CurrentUpgradeRunes and the tier CurrentUpgradeCap, which
 * pick drain amount, drain speed and search timing. DarkNexusSacrifice, the victim's entity id
 * with 0 meaning none, is chosen or dropped by OnGameTickGenerateEssence and damaged by
 * DevouringSacrifice. ToTreeAttributes and FromTreeAttributes save this state and sync it to
 * clients. On the client the block shows its info text, a dialog and highlights of missing
 * multiblock parts, and has a renderer and a looping sound.
 */
using dravolor.src.client.dialog.stations;
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.station;
using dravolor.src.common.entity;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entity.familiar;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.slot.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Text.RegularExpressions;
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
	public class BlockEntityStationDevouringVoidRM : BEMSEssenceProviderRM
	{
        public static string NAME { get; } = "BlockEntityStationDevouringVoidRM";

        #region DECLARE AND DEFINE
        /// <summary>
        /// Saved under its own tree key and read only by OnTickLacrimaTransfer in this class to
        /// pick the direction of each 25-essence move.
        /// </summary>
        public bool IsInLacrimaStorageMode { get; set; } // set by client to tell the server what the preference is. If true, server will transfer lacrima essence to player. Else, go the other way.
        /// <summary>
        /// Entity id of the creature now being drained, with 0 meaning no victim.
        /// OnGameTickGenerateEssence picks it, checks it and clears it. DevouringSacrifice damages
        /// it and clears it on death or when the pool is full. It is saved under the key
        /// "sacrifice".
        /// </summary>
        public long DarkNexusSacrifice { get; set; } //default to 0.
        public MagicalTraitsRM MagicalTraitRM;

        #region UpgradeVars
        /// <summary>
        /// Set on the server by RunNexusUpgradeCheckRunes when either rune ring holds at least 8
        /// rune blocks. It widens the rust sickness search and hides the rune hint in the block
        /// info.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; } //have to run check and this is used to show correct tooltip messages
        /// <summary>
        /// Tier from 0 to 4 written by RunNexusUpgradeCheckCap. It picks the essence per drain, the
        /// drain interval in DevouringSacrifice and the search delay in OnGameTickGenerateEssence,
        /// and it picks which runestone hint GetBlockInfo shows.
        /// </summary>
        public int CurrentUpgradeCap { get; set; } //have to run check and this is used to show correct tooltip messages
        #endregion

        #region Render/// vars for renderer
        /// <summary>
        /// The server sets this each second from the sunlight level at the block, and MarkDirty
        /// carries it to clients. While it is false no victim is searched for and any held victim
        /// is released.
        /// </summary>
        public bool IsGeneratingEssence { get; set; } //default to false.
        /// <summary>
        /// The essence pool. It is saved and synced under the key held by
        /// NexusStoredEssenceMaxTextOnly, and SetDialogValues uses that same key.
        /// </summary>
        public int StoredEssenceCurrent { get; set; } // for display purposes
        /// <summary>
        /// Position of the one linked station, or null when nothing is linked. The info box counts
        /// it, and breaking the block tells that station to drop its link.
        /// </summary>
        public Vintagestory.API.MathTools.Vec3i LeylineBlockPosConnectedStation1 { get; set; }
        /// <summary>
        /// Exists only on the client. Initialize registers it at the AfterBlit stage, and
        /// DisposeRenderer unregisters it.
        /// </summary>
        private MagicStationDevouringVoidRendererRM renderer; // for rendering
        #endregion

        #region InventoryVars
        /// <summary>
        /// Holds the dialog built by CreateClientDialogDevouringVoid so that loading and slot
        /// changes can push new values into its tree.
        /// </summary>
        private GuiDialogStationDevouringVoidRM clientDialog;
        public override string InventoryClassName
        {
            get
            {
                return "StationDevouringVoidContents";
            }
        }
        public virtual string DialogTitle
        {
            get
            {
                return Lang.Get("DevouringVoid");
            }
        }
        /// <summary>
        /// Null when the block has no BEBehaviorAnimatable, which is why Initialize checks it
        /// before setting up the animator.
        /// </summary>
        private BlockEntityAnimationUtil animUtil
        {
            get
            {
                return base.GetBehavior<BEBehaviorAnimatable>()?.animUtil;
            }
        }
        /// <summary>
        /// Despite its name, this is the tree key under which the current essence, not the maximum,
        /// is saved, loaded and sent to the dialog.
        /// </summary>
        protected string NexusStoredEssenceMaxTextOnly { get; } = "blockentity-nexus-storedessencemax_rm";
        protected string NexusInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string NexusInputItemProcessingTimeCurrentTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
        protected string NexusInputItemCraftingProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocessingtime_rm";
        protected string NexusInputItemCraftingProcessingTimeCurrentTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocesscounter_rm";
        /// <summary>
        /// Prefix of the inventory id. Initialize appends the block position so each placed block
        /// gets its own inventory.
        /// </summary>
        protected string DevouringVoidInventoryIDTextOnly { get; } = "devouringvoidinventoryid";
        #endregion

        #region SlotVar
        /// <summary>
        /// Slot indices used by the inventory factory in the constructor. Slot 0 is a plain
        /// ItemSlot, and slot 1 is the lacrima slot that OnTickLacrimaTransfer reads.
        /// </summary>
        public int SlotFuel = 0;
        public int SlotLacrima = 1;
        #endregion

        #region GenerationAccum
        /// <summary>
        /// Set to 10000 in the constructor. Drains stop adding once the pool reaches it, and
        /// OnGameTickGenerateEssence clamps the pool back to it.
        /// </summary>
        public int StoredEssenceMax { get; set; }
        public float CurrentEssenceGenerationModifier { get; set; }

        /// <summary>
        /// Counts the 1000 ms ticks of OnGameTickGenerateEssence while essence is being generated.
        /// It is compared with timeneeded and reset to 0 whenever a search or check runs.
        /// </summary>
        private float oneSecAccum = 0;
        /// <summary>
        /// Sum of the dt seconds passed to DevouringSacrifice. It is reset each time a drain
        /// interval elapses.
        /// </summary>
        private float oneSecAccum1 = 0;
        /// <summary>
        /// Essence moved per one-second lacrima tick in either direction. It is set to 25 in the
        /// constructor.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }


        /// <summary>
        /// Essence added per drain when the tier is 0. The four fields below are for tiers 1 to 4,
        /// and the same ladder of checks on CurrentUpgradeCap picks among them wherever a drain
        /// happens.
        /// </summary>
        public int EssenceGenerateAmountDarkTickNoTier { get; set; }
        public int EssenceGenerateAmountDarkTickTier1 { get; set; }
        public int EssenceGenerateAmountDarkTickTier2 { get; set; }
        public int EssenceGenerateAmountDarkTickTier3 { get; set; }
        public int EssenceGenerateAmountDarkTickTier4 { get; set; }
        /// <summary>
        /// Damage dealt to the victim on each drain. OnSacrificeTick uses 0.25 for players instead.
        /// </summary>
        public float EssenceGenerateHPDarkTick = 1f;
        /// <summary>
        /// Seconds of ticks counted before the victim is rechecked. It is halved at tier 4 and is
        /// also the life time given to each spawned effect entity.
        /// </summary>
        public int EssenceGenerateTimeDarkTick = 5;
        /// <summary>
        /// Radius, horizontal and vertical, of the victim search around the block centre.
        /// IsValidSacrificeTarget also passes it as the contact distance.
        /// </summary>
        public float EssenceGenerateDistanceDarkTick = 4.5f;
        #endregion

        #region SacrificeArray
        //All
        public Entity[] SacrificeEntityArray = Array.Empty<Entity>();
        /// <summary>
        /// Filled by OnGameTickMakeListOfNearbyEntities with every living, non-mechanical, non-pet
        /// agent within 5 blocks whose maximum health is within the config limit, without any
        /// contact check.
        /// </summary>
        public Entity[] TotalSacrificeEntityArray = Array.Empty<Entity>();
        public Entity[] RemainingSacrificeEntityArray = Array.Empty<Entity>();
        #endregion

        #region EssenceCost
        /// <summary>
        /// Essence taken from the pool when a small rust crystal's dark ticker is already at or
        /// past its maximum. Initialize sets it to 50.
        /// </summary>
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        public int EssenceCostForRustCrystalTickForMedium { get; set; }
        /// <summary>
        /// The same charge for large rust crystals, set to 500 in Initialize.
        /// </summary>
        public int EssenceCostForRustCrystalTickForLarge { get; set; }
        #endregion

        #region HighlightVars
        protected Dictionary<long, int> pullTicks = new Dictionary<long, int>();
        /// <summary>
        /// Output slot for Api.World.RayTraceForSelection in hasDirectContact. It is set to null
        /// before every ray so a hit from an earlier ray is not read.
        /// </summary>
        protected BlockSelection blockSel = new BlockSelection();
        /// <summary>
        /// Entity output of the same ray trace. It is reset with blockSel, but only blockSel
        /// decides the result.
        /// </summary>
        protected EntitySelection entitySel = new EntitySelection();

        /// <summary>
        /// Started by Interact and counted by OnGameTickHighlights. When the counter passes 10, the
        /// multiblock highlight is cleared and the timer stops.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        public int TimerForHighlightReset { get; set; }

        protected Vec3d rayTraceFrom = new Vec3d();
        protected Vec3d rayTraceTo = new Vec3d();
        #endregion

        #region CollideVars
        public long lastOwnPlayerCollideMs { get; private set; }
        /// <summary>
        /// Stamped with the world's elapsed milliseconds by OnGameTickGenerateEssence and
        /// OnGameTickAccumulateRustCrystalTicks each time they run.
        /// </summary>
        public long lastEntityCollideMs { get; private set; }
        #endregion

        #region vars for sackcheck
        /// <summary>
        /// Scratch vector that hasDirectContact fills with the block centre, so no new vector is
        /// made on each call.
        /// </summary>
        protected readonly Vec3d tmpPos = new Vec3d();
        #endregion
        #endregion
        //Fun fun times, remember that custom block entities must have a parameterless constructor.
        public BlockEntityStationDevouringVoidRM()
		{

            // Max inventory slots.
            MaxSlots = 2;

			// Inventory, note that the inventory is not accessed directly, only through the inventory manager and inventory systems.
			StoredEssenceMax = 10000;
			// The four per-tier amounts below are copied from the config once, here, so a block
			// entity keeps the values that were present when it was created.
			LacrimaTransferAmount = 25;

            EssenceGenerateAmountDarkTickNoTier = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES;
            EssenceGenerateAmountDarkTickTier1 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES;
            EssenceGenerateAmountDarkTickTier2 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES;
            EssenceGenerateAmountDarkTickTier3 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES;
            EssenceGenerateAmountDarkTickTier4 = DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES;

            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;

            MagicalTraitRM = new MagicalTraitsRM("none");

            // The factory gets each slot id in turn. Id 1 gets the lacrima slot class and every
            // other id a plain slot, so changing SlotLacrima also changes which slot is special.
            inventory = new InventoryGeneric(this.MaxSlots, null, null, delegate (int id, InventoryGeneric self)
            {
                if (id == SlotFuel)
                {
                    return new ItemSlot(self);
                }
                if (id == SlotLacrima)
                {
                    return new ItemSlotEssenceGeneratorLacrimaDark(self);
                }
                return new ItemSlot(self);
            });
            // Slot changes refresh the dialog and mark the chunk for saving, and closing the
            // inventory disposes the dialog.
            this.inventory.SlotModified += this.OnSlotModified;
            this.inventory.OnInventoryClosed += OnInventoryClosed;
            this.inventory.OnInventoryOpened += OnInvOpened;
        }

        /// <summary>
        /// Runs on both sides. capi stays null on the server, so every use of it here sits behind a
        /// client-side check.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            this.capi = api as ICoreClientAPI;

            this.inventory.Pos = base.Pos;
            // The id carries the block position, for example
            // "devouringvoidinventoryid-100/64/200", so two blocks never share an inventory.
            this.inventory.LateInitialize(this.DevouringVoidInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);

            // The medium cost is never assigned here, so it keeps its default of 0.
            EssenceCostForRustCrystalTickForSmall = 50;
            EssenceCostForRustCrystalTickForLarge = 500;

            if (base.Block.Attributes != null)
            {
                // Each entry in the block's "multiblockStructuresCaps" attribute becomes a
                // structure in msPossibleList, and Interact compares against these when
                // highlighting missing parts.
                foreach (JsonObject jsonObject in this.Block.Attributes["multiblockStructuresCaps"].AsArray())
                {
                    MultiblockStructure multiblockStructure = jsonObject.AsObject<MultiblockStructure>(null);
                    multiblockStructure.InitForUse(0.0f);
                    this.msPossibleList.Add(multiblockStructure);
                }
            }

            // Both sides register this 250 ms drain tick, but it returns at once on the client.
            // The essence tick runs each second, and the rust crystal tick runs every 10 s with
            // its first call delayed by 150 ms.
            RegisterGameTickListener(DevouringSacrifice, 250);
            RegisterGameTickListener(OnGameTickGenerateEssence, 100 * 10);
            RegisterGameTickListener(OnGameTickAccumulateRustCrystalTicks, 10000, 150);

            if (api.World.Side.IsServer())
            {
                // Lacrima transfer runs each second, and rust sickness runs every 500 ms after a
                // 1000 ms start delay. Both are registered only on the server.
                RegisterGameTickListener(new Action<float>(this.OnTickLacrimaTransfer), 100 * 10);
                RegisterGameTickListener(new Action<float>(this.OnTickDebuffRustSickness), 50 * 10, 1000);
            }

            if (api.World.Side.IsClient())
            {
                // Only the client draws multiblock highlights, so only the client counts down
                // their reset.
                RegisterGameTickListener(OnGameTickHighlights, 100 * 10);
            }


            if (api.World.Side == EnumAppSide.Client)
            {
                if (animUtil != null)
                {
                    // The animator takes the shape's Y rotation so the animation lines up with how
                    // the block is turned.
                    float rotY = base.Block.Shape.rotateY; // if your shape has rotation
                    animUtil?.InitializeAnimator("devouringvoid", null, null, new Vec3f(0f, rotY, 0f));
                }

                // A looping sound at the block position with range 2. It is disposed in
                // OnBlockRemoved and OnBlockUnloaded.
                translocatingSound = ((api as ICoreClientAPI).World).LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = .5f,
                    Range = 2
                });
            }

            if (api is ICoreClientAPI)
            {
                // The renderer is unregistered at the same AfterBlit stage by DisposeRenderer.
                renderer = new MagicStationDevouringVoidRendererRM((api as ICoreClientAPI), Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(renderer, Vintagestory.API.Client.EnumRenderStage.AfterBlit, "magicstationdevouringvoidrenderer");
            }
        }

        /// <summary>
        /// Players whose watched attribute does not mark magic as unlocked get a single line.
        /// Everyone else gets the base info, the link count, the essence and the upgrade hints.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (!(forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {
                base.GetBlockInfo(forPlayer, dsc);

                if (base.Block != null)
                {
                    // Only one station can be linked, so this is 0 or 1, and at 1 the "full" text
                    // is added.
                    var MagicStationConnectedNumber = 0;

                    if (this.LeylineBlockPosConnectedStation1 != null) { MagicStationConnectedNumber++; }

                    if (MagicStationConnectedNumber == 1)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + MagicStationConnectedNumber + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + MagicStationConnectedNumber);
                    }
                    dsc.AppendLine("================================");

                    // Holding sneak shows the linked station's name, distance and position.
                    if (forPlayer.Entity.Controls.Sneak && MagicStationConnectedNumber > 0)
                    {
                        if (this.LeylineBlockPosConnectedStation1 != null)
                        {
                            AddLeylineInfoToInfoBox(this.LeylineBlockPosConnectedStation1, dsc);
                            dsc.AppendLine("================================");
                        }
                    }

                    string[] messages = {
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3")
                    };
                    // Cycles through the three lines once per second. For example, 7400 elapsed ms
                    // gives 7 % 3 = 1, so the second line shows.
                    dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", StoredEssenceCurrent, StoredEssenceMax));
                    dsc.AppendLine("================================");

                    // The runestone hints use capi, which exists only on the client. Tier 0 shows
                    // two hints, tier 4 shows one, and tiers 1 to 3 show another.
                    if (Api.World.Side.IsClient() && CurrentUpgradeCap == 0)
                    {
                        var player = capi.World.Player;

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));
                        dsc.AppendLine("================================");
                    }
                    if (Api.World.Side.IsClient() && CurrentUpgradeCap >= 4)
                    {
                        var player = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage5"));
                        dsc.AppendLine("================================");
                    }
                    else if (Api.World.Side.IsClient() && CurrentUpgradeCap > 0)
                    {
                        var player = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));
                        dsc.AppendLine("================================");
                    }
                    // The rune hint shows until RunNexusUpgradeCheckRunes has found a full ring on
                    // the server and the flag has synced.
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
        /// Writes the linked block's name and its distance rounded to one decimal. X and Z are
        /// shown relative to the map centre by subtracting half the map size, so with MapSizeX
        /// 1024000 an X of 512100 shows as 100.
        /// </summary>
        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            if (posIn != null)
            {
                dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z)).GetPlacedBlockName(Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z))) + " ]</font> " + Math.Round(posIn.DistanceTo(this.Pos.AsVec3i), 1) + "m");
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) + ", " + posIn.Y + ", " + (posIn.Z - Api.World.BlockAccessor.MapSizeZ / 2) + "</font>");
            }
        }


        /// <summary>
        /// Every key read here must match the one written in ToTreeAttributes. When Api is already
        /// set, as on a client update, the loaded stacks are resolved at once. On the client the
        /// block is redrawn and any open dialog gets the new values.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            this.inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

            if (this.Api != null)
            {
                this.inventory.AfterBlocksLoaded(this.Api.World);
            }

            this.IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            this.DarkNexusSacrifice = tree.GetLong("sacrifice", 0);

            this.CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            this.CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm", 0);

            this.IsGeneratingEssence = tree.GetBool("blockentity-devouringvoid-isgeneratingessence_rm", false);

            // Read from the same key ToTreeAttributes writes. GetInt gives 0 when the key is
            // absent.
            this.StoredEssenceCurrent = tree.GetInt(NexusStoredEssenceMaxTextOnly);

            this.LeylineBlockPosConnectedStation1 = TreeAttributeUtil.GetVec3i(tree, "blockentity-nexus-leylineblockpos-station1_rm");

            if (this.Api?.Side == EnumAppSide.Client)
            {
                this.MarkDirty(true);
                if (this.clientDialog != null)
                {
                    this.SetDialogValues(this.clientDialog.Attributes);
                }
            }
        }
        /// <summary>
        /// The inventory goes into its own subtree "inventory", which FromTreeAttributes reads
        /// back.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute treeAttribute = new TreeAttribute();
            this.inventory.ToTreeAttributes(treeAttribute);
            tree["inventory"] = treeAttribute;

            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", this.IsInLacrimaStorageMode);
            tree.SetLong("sacrifice", this.DarkNexusSacrifice);

            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", this.CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", this.CurrentUpgradeCap);

            tree.SetBool("blockentity-devouringvoid-isgeneratingessence_rm", this.IsGeneratingEssence);

            tree.SetInt(NexusStoredEssenceMaxTextOnly, this.StoredEssenceCurrent);

            // The station position is written only when a link exists.
            if (this.LeylineBlockPosConnectedStation1 != null) { TreeAttributeUtil.SetVec3i(tree, "blockentity-nexus-leylineblockpos-station1_rm", this.LeylineBlockPosConnectedStation1); }
        }
        private void OnInvOpened(IPlayer player)
        {
        }
        /// <summary>
        /// Disposes the dialog and marks the chunk modified so the inventory change is saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            if (this.invDialog != null)
            {
                this.invDialog?.Dispose();
            }

            this.invDialog = null;
            base.Api.World.BlockAccessor.GetChunkAtBlockPos(base.Pos)?.MarkModified();
        }
        /// <summary>
        /// Reads the block again from the world before refreshing an open client dialog, then marks
        /// the chunk so the slot change is saved.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            this.Block = base.Api.World.BlockAccessor.GetBlock(base.Pos);

            if (base.Api is ICoreClientAPI && this.clientDialog != null)
            {
                this.SetDialogValues(this.clientDialog.Attributes);
            }

            base.Api.World.BlockAccessor.GetChunkAtBlockPos(base.Pos)?.MarkModified();
        }
        public int getInventoryStackLimit()
        {
            return 64;
        }
        /// <summary>
        /// The checks run in order. Players without unlocked magic get a message. Resonators and
        /// the listed wands or spellcasting tools return false so the item's own handling runs. On
        /// the client, sneaking with a tier below 4 toggles missing-part highlights. Any other hand
        /// state toggles the dialog on the client and returns true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!(byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            else if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                return false;
            } // a bunch of items that are allowed to change this status
            else if (Api.World.Side.IsClient() && CurrentUpgradeCap < 4 && byPlayer.Entity.Controls.Sneak)
            {
                // The first sneak click runs Interact and highlights, and the next one clears.
                // CanSeeMissingBlocks is set true even when Interact found nothing missing.
                if (this.CanSeeMissingBlocks && this.msHighlighted != null)
                {
                    this.msHighlighted?.ClearHighlights(Api.World, byPlayer);
                    this.msHighlighted = null;

                    this.CanSeeMissingBlocks = false;
                }
                else
                {

                    this.Interact(byPlayer, true);
                    this.CanSeeMissingBlocks = true;
                }
                return false;
            }
            else if (byPlayer.Entity.RightHandItemSlot.Empty) // If player is holding nothing, open gui. Shift to close gui.
            {
                if (this.Api.Side == EnumAppSide.Client)
                {
                    // Only the client builds the dialog, and the server side still returns true so
                    // the click counts as handled.
                    base.toggleInventoryDialogClient(byPlayer, () => CreateClientDialogDevouringVoid());
                }
                return true;
            }
            else if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
            {
                if (this.Api.Side == EnumAppSide.Client)
                {
                    base.toggleInventoryDialogClient(byPlayer, () => CreateClientDialogDevouringVoid());
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills a synced tree with the current values before building the dialog, and keeps a
        /// reference so later loads can refresh it.
        /// </summary>
        private GuiDialogBlockEntity CreateClientDialogDevouringVoid()
        {
            SyncedTreeAttribute dialogTree = new SyncedTreeAttribute();
            SetDialogValues(dialogTree);
            this.clientDialog = new GuiDialogStationDevouringVoidRM(this.DialogTitle, this, base.Inventory, base.Pos, dialogTree, this.Api as ICoreClientAPI);
            return this.clientDialog;
        }

        /// <summary>
        /// Uses the same keys as ToTreeAttributes, so the dialog reads essence and the linked
        /// position under the names the save uses.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetInt(NexusStoredEssenceMaxTextOnly, this.StoredEssenceCurrent);

            if (this.LeylineBlockPosConnectedStation1 != null) { TreeAttributeUtil.SetVec3i(dialogTree, "blockentity-nexus-leylineblockpos-station1_rm", this.LeylineBlockPosConnectedStation1); }
        }

        /// <summary>
        /// Frees the client sound and renderer. If a block entity still stands at the linked
        /// position, a disconnect effect is sent there.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();

            translocatingSound?.Dispose();
            DisposeRenderer();
            if (this.LeylineBlockPosConnectedStation1 != null)
            {
                if (this.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(this.LeylineBlockPosConnectedStation1.X, this.LeylineBlockPosConnectedStation1.Y, this.LeylineBlockPosConnectedStation1.Z)) != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, this.LeylineBlockPosConnectedStation1.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                }
            }
        }
        /// <summary>
        /// Each of the three station types that can sit at the linked position has its provider
        /// link cleared and is marked dirty so the change reaches clients. The inventory is dropped
        /// at the block corner before the base handler runs.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (this.Api.Side == EnumAppSide.Client)
            {
                this.msHighlighted?.ClearHighlights(this.Api.World, byPlayer);
            }

            if (this.LeylineBlockPosConnectedStation1 != null)
            {
                if (this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) is BlockEntityStationArclightFurnaceRM blockmagicforwardportal)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, this.LeylineBlockPosConnectedStation1.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockmagicforwardportal.ConnectedEssenceProviderPos = null;
                    blockmagicforwardportal.MarkDirty(true, null);
                }
                if (this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) is BlockEntityStationOculusCoreRM blockentitymagicprojectorbase)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, this.LeylineBlockPosConnectedStation1.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockentitymagicprojectorbase.ConnectedEssenceProviderPos = null;
                    blockentitymagicprojectorbase.MarkDirty(true, null);
                }
                if (this.Api.World.BlockAccessor.GetBlockEntity(this.LeylineBlockPosConnectedStation1.AsBlockPos) is BlockEntityStationGatewayCoreRM blockentitymagicgateway)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(this.Api.World, this.LeylineBlockPosConnectedStation1.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    blockentitymagicgateway.ConnectedEssenceProviderPos = null;
                    blockentitymagicgateway.MarkDirty(true, null);
                }
            }

            this.inventory.DropAll(new Vec3d((double)((float)this.Pos.X), (double)((float)this.Pos.Y), (double)((float)this.Pos.Z)), 0);

            base.OnBlockBroken();
        }
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();

            translocatingSound?.Dispose();
            DisposeRenderer();
        }

        /// <summary>
        /// Clears the field after disposing, so the second call that follows OnBlockRemoved or
        /// OnBlockUnloaded does nothing.
        /// </summary>
        private void DisposeRenderer()
        {
            if (renderer == null) return;
            capi?.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
            renderer.Dispose();
            renderer = null;
        }

        /// <summary>
        /// Packet 1001 closes the inventory for the local player, then closes and disposes the
        /// block's dialog and forgets it.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            if (packetid == 1001)
            {
                (this.Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(this.Inventory);
                GuiDialogBlockEntity guiDialogBlockEntity = this.invDialog;
                if (guiDialogBlockEntity != null)
                {
                    guiDialogBlockEntity.TryClose();
                }
                GuiDialogBlockEntity guiDialogBlockEntity2 = this.invDialog;
                if (guiDialogBlockEntity2 != null)
                {
                    guiDialogBlockEntity2.Dispose();
                }
                this.invDialog = null;
            }
        }

        /// <summary>
        /// Starts the highlight reset timer and picks the structure with the fewest missing blocks.
        /// Ties go to the first in the list because the comparison is strict. If that structure is
        /// incomplete, it is highlighted, an error with the missing count is shown, and false is
        /// returned. A complete structure returns true only when the active hotbar slot is empty.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            this.IsTimerForHighlightResetRunning = true;
            this.TimerForHighlightReset = 0;

            int[] wantNumbersList = new int[this.msPossibleList.Count];
            int[] incompleteList = new int[this.msPossibleList.Count];
            int sameLongestMS = 0;
            BlockPos pos = this.Pos;
            for (int i = 0; i < this.msPossibleList.Count; i++)
            {
                int numberMissing = 0;
                // The callback runs once per wrong block, so numberMissing is the count shown in
                // the error message, while notit is the count used to rank the structures.
                int notit = this.msPossibleList[i].InCompleteBlockCount(base.Api.World, this.Pos, delegate (Block haveBlock, AssetLocation wantLoc)
                {
                    numberMissing++;
                });
                incompleteList[i] = notit;
                wantNumbersList[i] = numberMissing;
            }
            // Starts at int.MaxValue so the first structure always becomes the lowest. For
            // example, counts of 3 and 1 pick index 1.
            int lowest = 2147483647;
            for (int j = 0; j < this.msPossibleList.Count; j++)
            {
                if (incompleteList[j] < lowest)
                {
                    lowest = incompleteList[j];
                    sameLongestMS = j;
                }
            }
            if (incompleteList[sameLongestMS] > 0)
            {
                this.msHighlighted = this.msPossibleList[sameLongestMS];
            }
            if (incompleteList[sameLongestMS] > 0)
            {
                if (wantNumbersList[sameLongestMS] > 0)
                {
                    ICoreClientAPI coreClientAPI = this.capi;
                    if (coreClientAPI != null)
                    {
                        coreClientAPI.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-essencegenerator-missingrunestone1", new object[]
                        {
                        wantNumbersList[sameLongestMS]
                        }));
                    }
                }
                if (this.Api.Side == EnumAppSide.Client)
                {
                    this.msHighlighted.HighlightIncompleteParts(this.Api.World, byPlayer, pos);
                }
                return false;
            }
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (activeHotbarSlot.Empty)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Replacements are gathered first and applied in a second loop, because changing the keys
        /// of BlockNumbers while enumerating it would throw. Only keys for which WildCardReplace
        /// returns non-null are changed.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> replacesList = new Dictionary<AssetLocation, AssetLocation>();

            foreach (var pair in ms.BlockNumbers)
            {
                AssetLocation val = WildcardUtil.WildCardReplace(pair.Key, search, replace);
                if (val != null)
                {
                    replacesList.Add(pair.Key, val);
                }

            }

            foreach (KeyValuePair<AssetLocation, AssetLocation> val in replacesList)
            {
                this.ChangeKeyInDict(ms.BlockNumbers, val.Key, val.Value);
            }
        }
        /// <summary>
        /// Moves a value to a new key. It returns false and changes nothing when oldKey is absent,
        /// and it overwrites any value already stored under newKey.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            if (!dict.Remove(oldKey, out TValue value))
            {
                return false;
            }

            dict[newKey] = value;
            return true;
        }

        protected override void HandleSoundClient(float dt)
        {

        }

        /// <summary>
        /// Runs each second on both sides. The upgrade checks change state only on the server. The
        /// server sets IsGeneratingEssence from sunlight, admin variants refill, and then the
        /// victim is searched for or checked, held while generating and released when not.
        /// </summary>
        private void OnGameTickGenerateEssence(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (Api.World.Side == EnumAppSide.Client)
            {
                 HandleSoundClient(dt);
            }

            this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);
            this.RunNexusUpgradeCheckCap(this.Api.World, this.Pos);

            if (this.Api.World.Side.IsServer())
            {
                // Sunlight level 15 or less counts as dark enough to generate. Clients are marked
                // dirty only when the flag changes.
                if (this.Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.TimeOfDaySunLight) <= 15)
                {
                    if (!this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = true;
                        this.MarkDirty(true);
                    }
                }
                else
                {
                    if (this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = false;
                        this.MarkDirty(true);
                    }
                }
            }

            // A block whose code path has "-admin-" is refilled to the maximum each second on both
            // sides and never takes a victim.
            if (this.Block.Code.Path.Contains("-admin-"))
            {
                if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                    this.MarkDirty(true);
                }
            }
            else
            {
                //preventing null ref crash. probably not necessary but just in case
                if (Api.World.Side.IsClient()) { return; }
                else
                {
                    if (this.IsGeneratingEssence)
                    {

                        oneSecAccum++; // accum a sec every tick

                        var amount = EssenceGenerateAmountDarkTickNoTier;

                        if (CurrentUpgradeCap >= 4) { amount = EssenceGenerateAmountDarkTickTier4; }
                        else if (CurrentUpgradeCap >= 3) { amount = EssenceGenerateAmountDarkTickTier3; }
                        else if (CurrentUpgradeCap >= 2) { amount = EssenceGenerateAmountDarkTickTier2; }
                        else if (CurrentUpgradeCap >= 1) { amount = EssenceGenerateAmountDarkTickTier1; }

                        if (StoredEssenceCurrent < StoredEssenceMax)
                        {
                            // With EssenceGenerateTimeDarkTick at 5, a held victim is checked when
                            // the counter passes 5, so on the 6th tick. At tier 4 it is checked on
                            // the 3rd tick, past 2.5. With no victim the threshold is 0.5, so the
                            // search runs every tick.
                            float timeneeded = EssenceGenerateTimeDarkTick;

                            if (CurrentUpgradeCap >= 4)
                            {
                                timeneeded = EssenceGenerateTimeDarkTick * 0.5f;
                            }

                            if (this.DarkNexusSacrifice == 0)
                            {
                                timeneeded = 0.5f;
                            }

                            if (oneSecAccum > timeneeded)
                            {

                                oneSecAccum = 0;

                                if (this.DarkNexusSacrifice == 0)
                                {


                                    // Only living non-players whose properties have attributes and
                                    // are not marked "isMechanical" come back. An entity whose
                                    // Attributes are null is left out.
                                    Entity[] es = Api.World.GetEntitiesAround(Pos.AddCopy(.5f, .5f, .5f).ToVec3d(), EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick, (e) =>
                                    {
                                        return !(e is EntityPlayer) && e.Alive && (e.Properties.Attributes != null && !e.Properties.Attributes.IsTrue("isMechanical"));
                                    });

                                    //MULTIPLE sacrifices around the block
                                    if (es != null)
                                    {
                                        for (int esIndex = 0; esIndex < es.Count(); esIndex++)
                                        {
                                            Entity val1 = (Entity)es.GetValue(esIndex);

                                            if (val1 is EntityAgent)
                                            {
                                                EntityAgent listedentity = (EntityAgent)val1;

                                                if (listedentity is not EntityPlayer)
                                                {
                                                    // An entity is passed over if it matches IsIgnored's
                                                    // whole-path wildcard match, contains any ignore
                                                    // entry as a substring, has a "generation" of 10 or
                                                    // more, is marked "tamed" or is a pet.
                                                    bool hasIgnore = IsIgnored(listedentity);

                                                    // A plain substring match, unlike IsIgnored. An
                                                    // entry "wolf" catches "wolf-male" here, while
                                                    // IsIgnored matches it only when written as "wolf*".
                                                    if (DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count() > 0)
                                                    {
                                                        for (int index = 0; index < DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count(); index++)
                                                        {
                                                            if (listedentity.Code.Path.Contains(DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST[index]))
                                                            {
                                                                hasIgnore = true;
                                                            }
                                                        }
                                                    }

                                                    if (listedentity.WatchedAttributes.GetInt("generation") >= 10)
                                                    {
                                                        hasIgnore = true;
                                                    }
                                                    JsonObject attributes = listedentity.Properties.Attributes;
                                                    if (attributes != null && attributes.IsTrue("tamed") == true)
                                                    {
                                                        hasIgnore = true;
                                                    }
                                                    if (listedentity is EntityPetRM) { hasIgnore = true; }

                                                    if (!hasIgnore && listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                                                    {
                                                        // An entity without direct contact is skipped, and the
                                                        // search goes on with the next one.
                                                        if (!hasDirectContact(listedentity, 6, 6)) { continue; }

                                                        // The loop does not stop on a match, so each
                                                        // qualifying entity overwrites the id and the last
                                                        // one in the array becomes the victim.
                                                        if (listedentity.GetBehavior<EntityBehaviorHealth>().MaxHealth <= DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH)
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
                                    // Rechecks that the held victim is still within the search
                                    // radius, alive and has health, and clears the id when it is
                                    // not found.
                                    Entity[] es = Api.World.GetEntitiesAround(Pos.AddCopy(.5f, .5f, .5f).ToVec3d(), EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick);
                                    var hasTarget = false;
                                    //MULTIPLE sacrifices around the block
                                    if (es != null)
                                    {
                                        for (int esIndex = 0; esIndex < es.Count(); esIndex++)
                                        {
                                            Entity val1 = (Entity)es.GetValue(esIndex);

                                            if (val1 is EntityAgent)
                                            {
                                                EntityAgent listedentity = (EntityAgent)val1;
                                                if (listedentity is not EntityPlayer)
                                                {

                                                    if (listedentity.EntityId == DarkNexusSacrifice && listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                                                    {
                                                        hasTarget = true;
                                                        MarkDirty(true);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (!hasTarget)
                                    {
                                        DarkNexusSacrifice = 0;
                                        MarkDirty(true);
                                    }
                                }




                                MarkDirty(true);
                            }
                        }
                    }

                    // Each second while generating, the victim's AI tasks are replaced by the root
                    // task and it is set flying, which keeps it in place.
                    if (IsGeneratingEssence && DarkNexusSacrifice != 0)
                    {
                        if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                        {
                            ApplyRootTaskAI(listedentity);
                            if (!listedentity.Controls.IsFlying) { ApplyEffectToSacrifice(listedentity, true); }
                        }
                    }

                    // When generation stops, the victim is set back to not flying and dropped, so
                    // the next dark period starts a fresh search.
                    if (!IsGeneratingEssence && DarkNexusSacrifice != 0)
                    {
                        if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                        {
                            if (listedentity.Controls.IsFlying) { ApplyEffectToSacrifice(listedentity, false); }
                        }
                        DarkNexusSacrifice = 0;
                    }

                    // Drains and lacrima moves can push the pool past the maximum, and this trims
                    // it back each second.
                    if (StoredEssenceCurrent > StoredEssenceMax)
                    {
                        StoredEssenceCurrent = StoredEssenceMax;
                    }
                }
            }
        }

        /// <summary>
        /// Runs every 250 ms and returns on the client. It drains the victim once per interval,
        /// which depends on the tier: 2 s for tiers 0 and 1, 1 s for tier 2, 0.5 s for tier 3 and
        /// 0.1 s for tier 4. At tier 4 each 0.25 s tick already meets the interval, so it drains on
        /// every call.
        /// </summary>
        public void DevouringSacrifice(float dt) 
        {

            //preventing null ref crash. probably not necessary but just in case
            if (Api.World.Side.IsClient()) { return; }
            else
            {
                this.oneSecAccum1 += dt;

                float interval = 2;
                if (this.CurrentUpgradeCap >= 4) { interval = 0.1f; }
                else if (this.CurrentUpgradeCap >= 3) { interval = 0.5f; }
                else if (this.CurrentUpgradeCap >= 2) { interval = 1f; }

                //essence or sacrifice running out
                if ((this.StoredEssenceCurrent >= this.StoredEssenceMax) &&
                    (this.DarkNexusSacrifice != 0)
                    )
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;

                    if (Api.World.GetEntityById(DarkNexusSacrifice) is EntityAgent listedentity)
                    {
                        if (listedentity.Controls.IsFlying) { ApplyEffectToSacrifice(listedentity, false); }
                    }
                    this.DarkNexusSacrifice = 0;
                    this.MarkDirty(true);
                }
                //take hp from sacrifice
                else if (this.oneSecAccum1 >= interval)
                {
                    this.oneSecAccum1 = 0;


                    if (this.DarkNexusSacrifice != 0)
                    {
                        var amount = EssenceGenerateAmountDarkTickNoTier;

                        if (CurrentUpgradeCap >= 4) { amount = EssenceGenerateAmountDarkTickTier4; }
                        else if (CurrentUpgradeCap >= 3) { amount = EssenceGenerateAmountDarkTickTier3; }
                        else if (CurrentUpgradeCap >= 2) { amount = EssenceGenerateAmountDarkTickTier2; }
                        else if (CurrentUpgradeCap >= 1) { amount = EssenceGenerateAmountDarkTickTier1; }


                        // When the id does not resolve, for example because the entity is
                        // unloaded, the id is kept here. OnGameTickGenerateEssence clears it on
                        // its next check.
                        var listedentity3 = Api.World.GetEntityById(DarkNexusSacrifice);
                        if (listedentity3 != null)
                        {
                            if (listedentity3 is EntityAgent)
                            {
                                EntityAgent listedentity = (EntityAgent)listedentity3;

                                if (listedentity.HasBehavior<EntityBehaviorHealth>() && listedentity.Alive)
                                {
                                    DamageSource ds = new DamageSource()
                                    {
                                        Source = EnumDamageSource.Internal,
                                        Type = EnumDamageType.PiercingAttack,
                                        SourceBlock = Block
                                    };

                                    //move the sacrifice so it looks like its being devoured
                                    if (listedentity.Pos.SquareDistanceTo(Pos.X, Pos.Y, Pos.Z) >= 1f)
                                    {
                                        listedentity.TeleportToDouble(Pos.X + 0.5f, Pos.Y + 0f, Pos.Z + 0.5f);
                                    }

                                    float dmgIncPerTick = EssenceGenerateHPDarkTick;

                                    if (CurrentUpgradeCap >= 4)
                                    {
                                        dmgIncPerTick = EssenceGenerateHPDarkTick - 0f;
                                    }

                                    // The damage is passed by ref, so the health behaviour may
                                    // change it before applying. Marking the behaviour dirty syncs
                                    // the new health.
                                    listedentity.GetBehavior<EntityBehaviorHealth>().OnEntityReceiveDamage(ds, ref dmgIncPerTick);
                                    listedentity.GetBehavior<EntityBehaviorHealth>().MarkDirty();

                                    var essPlus = amount;
                                    if (listedentity.Code.Path.Contains("drifter-") || listedentity.Code.Path.Contains("shiver-") || listedentity.Code.Path.Contains("bowtorn-")) { essPlus = (int)(amount * 1f); }

                                    // The pool may end up above the maximum here. The next call's
                                    // full-pool branch and the clamp in OnGameTickGenerateEssence
                                    // bring it back.
                                    StoredEssenceCurrent += essPlus;

                                    // Spawns an effect entity at the victim that follows it by id
                                    // for EssenceGenerateTimeDarkTick seconds, with the effect
                                    // name in a watched attribute. The type is cast to
                                    // EntityDummySpellEffectsRM.
                                    EntityProperties entityType1 = listedentity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
                                    Entity entity1 = listedentity.World.ClassRegistry.CreateEntity(entityType1);
                                    Vec3d pos = new Vec3d(listedentity.Pos.X, listedentity.Pos.Y, listedentity.Pos.Z);
                                    entity1.Pos.SetPos(pos);
                                    entity1.Pos.SetFrom(entity1.Pos);
                                    entity1.World = listedentity.World;
                                    ((EntityDummySpellEffectsRM)entity1).TimeToLive = EssenceGenerateTimeDarkTick;
                                    ((EntityDummySpellEffectsRM)entity1).EntityToAttachTo = listedentity.EntityId;
                                    entity1.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", EParticleSpellEffects.toolresonatordisconnect.ToString());
                                    listedentity.World.SpawnEntity(entity1);


                                    // A victim killed by this drain is dropped and allowed to
                                    // despawn, so the next search can pick a new one.
                                    if (!listedentity.Alive)
                                    {
                                        DarkNexusSacrifice = 0;
                                        listedentity.AllowDespawn = true;
                                    }

                                    MarkDirty(true);
                                }
                                else
                                {
                                    DarkNexusSacrifice = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts seconds after Interact. On the 11th tick the highlight is cleared and
        /// msHighlighted is set to null, so the next sneak click runs Interact again even though
        /// CanSeeMissingBlocks is still true.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (this.IsTimerForHighlightResetRunning) { this.TimerForHighlightReset++; }

            if (this.TimerForHighlightReset > 10)
            {
                //only client side can use highlight
                if (Api.World.Side == EnumAppSide.Client)
                {
                    IPlayer player = (Api as ICoreClientAPI).World.Player;

                    this.msHighlighted?.ClearHighlights(this.Api.World, player);
                    this.msHighlighted = null;
                }

                this.IsTimerForHighlightResetRunning = false;
                this.TimerForHighlightReset = 0;
            }
        }
        /// <summary>
        /// Runs every 10 s on the server. It walks a 5 by 3 by 5 box around the block and advances
        /// the dark conversion ticker of rust crystals that are not unstable while the pool can
        /// pay. Where the pool is too low, the crystal's ticker is reset to 0.
        /// </summary>
        private void OnGameTickAccumulateRustCrystalTicks(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            if (this.Api.World.Side == EnumAppSide.Client)
            {
                return;
            }
            this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);

            if (this.BlockAccess != null)
            {
                var start = this.Pos.AddCopy(-2, -1, -2);
                var end = this.Pos.AddCopy(2, 1, 2);

                this.BlockAccess.Begin();

                this.BlockAccess.WalkBlocks(start, end, delegate (Block block, int x, int y, int z)
                {

                    // Id 0 is air, so empty positions are skipped before any type or code check.
                    if (block.Id == 0) { return; }; //Loaded yet not in memory blocks are null, IMPORTANT safety check

                    if (block is BlockElementalCrystalRM &&
                        block.Code.Path.Contains("-rust-") &&
                        !block.Code.Path.Contains("-unstable-"))
                    {
                        // Next(1, 101) gives 1 to 100, and 50 to 100 is 51 of those values, so
                        // each crystal advances on about 51% of runs.
                        var getprobability = Api.World.Rand.Next(1, 101);
                        if (getprobability >= 50)
                        {

                            if (block.Code.Path.Contains("-small-"))
                            {
                                // The ticker is raised on every successful run. The cost is taken
                                // only on runs where it was already at or past its maximum, so
                                // filling it up is free.
                                if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForSmall)
                                {
                                    if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM becrystalrm)
                                    {
                                        if (becrystalrm.TickerForConvertingToElementalCrystalUsingDark >= becrystalrm.MaxTicksForConvertingToElementalCrystal)
                                        {
                                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForSmall;
                                            this.MarkDirty(true);
                                        }
                                        becrystalrm.TickerForConvertingToElementalCrystalUsingDark++;

                                        becrystalrm.MarkDirty(true);
                                    }
                                }
                                else
                                {
                                    if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM becrystalrm)
                                    {
                                        if (becrystalrm.TickerForConvertingToElementalCrystalUsingDark > 0)
                                        {
                                            becrystalrm.TickerForConvertingToElementalCrystalUsingDark = 0;
                                            becrystalrm.MarkDirty(true);
                                        }
                                    }
                                }
                            }
                            // Large crystals follow the same steps with the larger cost. A path
                            // that has neither "-small-" nor "-large-" is left alone.
                            if (block.Code.Path.Contains("-large-"))
                            {
                                if (this.StoredEssenceCurrent >= this.EssenceCostForRustCrystalTickForLarge)
                                {
                                    if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM becrystalrm)
                                    {
                                        if (becrystalrm.TickerForConvertingToElementalCrystalUsingDark >= becrystalrm.MaxTicksForConvertingToElementalCrystal)
                                        {
                                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForLarge;
                                            this.MarkDirty(true);
                                        }
                                        becrystalrm.TickerForConvertingToElementalCrystalUsingDark++;

                                        becrystalrm.MarkDirty(true);
                                    }
                                }
                                else
                                {
                                    if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM becrystalrm)
                                    {
                                        if (becrystalrm.TickerForConvertingToElementalCrystalUsingDark > 0)
                                        {
                                            becrystalrm.TickerForConvertingToElementalCrystalUsingDark = 0;
                                            becrystalrm.MarkDirty(true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }, false);
            }

        }
        /// <summary>
        /// Runs every 500 ms on the server. Living players within RustSicknessRange of the block
        /// centre, or within RustSicknessRangeWithRunes when a rune ring is complete, get the rust
        /// sickness debuff.
        /// </summary>
        private void OnTickDebuffRustSickness(float dt)
        {
            Vec3d target = Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f); // Center of Nexus

            #region SYMPATHETIC HARMONIC DARKNESS
            Entity[] array3 = Api.World.GetEntitiesAround(target, (float)RustSicknessRange, (float)RustSicknessRange, (Entity e) =>
            {
                return e is EntityPlayer && e.Alive;
            });

            //default no runes, so get those in the radius
            bool runes = this.RunNexusUpgradeCheckRunes(this.Api.World, this.Pos);
            // The rune check runs first so CurrentUpgradeRunes is current. With runes the wider
            // query runs even when no player is in the short range.
            if (array3.Length == 0 && !runes) { return; }

            //now extend the range if has runes so they run away more
            if (CurrentUpgradeRunes)
            {
                array3 = Api.World.GetEntitiesAround(target, RustSicknessRangeWithRunes, RustSicknessRangeWithRunes, (Entity e) =>
                {
                    return e is EntityPlayer && e.Alive;
                });
            }

            if (array3 != null)
            {
                for (int index = 0; index < array3.Count(); index++)
                {
                    Entity val1 = (Entity)array3.GetValue(index);
                    if (val1 is EntityPlayer)
                    {
                        EntityPlayer entitysacrificed = (EntityPlayer)val1;

                        // The packet is sent only when the player's stored timer is at 5 or below,
                        // and it sets the debuff with 6.
                        if (entitysacrificed.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm") <= 5)
                        {
                            RMHelpers.SendPacketApplyDebuffRustSickness((int)6, entitysacrificed);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs each second on the server and moves LacrimaTransferAmount essence between the pool
        /// and a "toolessencelacrima-dark" item in slot 1. Other items in that slot are left alone.
        /// </summary>
        private void OnTickLacrimaTransfer(float dt)
        {
            if (this.inventory[this.SlotLacrima].Empty)
            {
                return;
            }

            var itemstackLacrima = this.inventory[this.SlotLacrima].Itemstack;

            // A stack without the stored attribute first gets it set to 0, and nothing moves on
            // that tick.
            if (!itemstackLacrima.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                itemstackLacrima.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                this.inventory[this.SlotLacrima].MarkDirty();
            }
            else
            {
                if (IsInLacrimaStorageMode)
                {
                    if (itemstackLacrima.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                    {
                        // In storage mode the item gains 25 only when it is under the config
                        // maximum and the pool holds at least 25.
                        if (itemstackLacrima.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm") < DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE
                            && this.StoredEssenceCurrent > 0
                            && this.StoredEssenceCurrent >= LacrimaTransferAmount)
                        {
                            itemstackLacrima.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", itemstackLacrima.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm") + LacrimaTransferAmount);
                            this.StoredEssenceCurrent -= LacrimaTransferAmount;

                            this.inventory[this.SlotLacrima].MarkDirty();
                            this.MarkDirty(true);
                        }
                    }
                }
                if (!this.IsInLacrimaStorageMode)
                {
                    if (itemstackLacrima.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                    {
                        // Otherwise the pool takes 25 from the item when the item holds at least
                        // 25 and the pool is below its maximum. The pool may briefly pass the
                        // maximum until the next clamp.
                        if (itemstackLacrima.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm") > 0 &&
                            this.StoredEssenceCurrent < this.StoredEssenceMax &&
                            itemstackLacrima.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm") >= LacrimaTransferAmount)
                        {
                            itemstackLacrima.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", itemstackLacrima.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm") - LacrimaTransferAmount);
                            this.StoredEssenceCurrent += LacrimaTransferAmount;

                            this.inventory[this.SlotLacrima].MarkDirty();
                            this.MarkDirty(true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Damages every non-ignored living agent within one block of the centre while essence is
        /// generated and the pool is not full. A player takes 0.25 damage and ends the loop without
        /// giving essence, and any other agent adds the tier's amount.
        /// </summary>
        private void OnSacrificeTick(float dt)
        {
            Entity[] entitylist = Api.World.GetEntitiesAround(this.Pos.ToVec3d().Add(.5, .5, .5), 1, 1, (e) =>
            {
                return (e is EntityAgent);
            });

            foreach (Entity listedentity in entitylist)
            {
                if (IsIgnored(listedentity)) { continue; }//entity code check;
                if (!listedentity.Alive) { continue; }//check if alive

                if (IsIgnored(listedentity)) { break; }//entity code check;

                if (this.IsGeneratingEssence)
                {
                    var amount = EssenceGenerateAmountDarkTickNoTier;

                    if (CurrentUpgradeCap >= 4) { amount = EssenceGenerateAmountDarkTickTier4; }
                    else if (CurrentUpgradeCap >= 3) { amount = EssenceGenerateAmountDarkTickTier3; }
                    else if (CurrentUpgradeCap >= 2) { amount = EssenceGenerateAmountDarkTickTier2; }
                    else if (CurrentUpgradeCap >= 1) { amount = EssenceGenerateAmountDarkTickTier1; }

                    if (this.StoredEssenceCurrent < StoredEssenceMax)
                    {
                        DamageSource damageSource = new DamageSource()
                        {
                            Source = EnumDamageSource.Internal,
                            Type = EnumDamageType.PiercingAttack,
                            SourceBlock = Block
                        };
                        float damageIncreasePerEssence = EssenceGenerateHPDarkTick;
                        if (listedentity is EntityPlayer)
                        {
                            damageIncreasePerEssence = .25f;
                        }
                        if (listedentity.HasBehavior<EntityBehaviorHealth>())
                        {
                            listedentity.GetBehavior<EntityBehaviorHealth>().OnEntityReceiveDamage(damageSource, ref damageIncreasePerEssence);
                            listedentity.GetBehavior<EntityBehaviorHealth>().MarkDirty();
                        }

                        if (listedentity is EntityPlayer)
                        {
                            break;
                        }

                        var essPlus = amount;
                        if (listedentity.Code.Path.Contains("drifter-") || listedentity.Code.Path.Contains("shiver-") || listedentity.Code.Path.Contains("bowtorn-")) { essPlus = (int)(amount * 1f); }

                        StoredEssenceCurrent += essPlus;

                        EntityProperties entityType1 = listedentity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
                        Entity entity1 = listedentity.World.ClassRegistry.CreateEntity(entityType1);
                        Vec3d pos = new Vec3d(listedentity.Pos.X, listedentity.Pos.Y, listedentity.Pos.Z);
                        entity1.Pos.SetPos(pos);
                        entity1.Pos.SetFrom(entity1.Pos);
                        entity1.World = listedentity.World;
                        ((EntityDummySpellEffectsRM)entity1).TimeToLive = EssenceGenerateTimeDarkTick;
                        ((EntityDummySpellEffectsRM)entity1).EntityToAttachTo = listedentity.EntityId;
                        entity1.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", EParticleSpellEffects.toolresonatordisconnect.ToString());


                        if (!listedentity.Alive && listedentity is EntityAgent)
                        {
                            ((EntityAgent)listedentity).AllowDespawn = true;
                            if (SacrificeEntityArray.Contains(listedentity))
                            {
                                SacrificeEntityArray.Remove(listedentity);
                            }
                        }
                        this.MarkDirty(true);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds both arrays. The candidate array uses the 4.5 radius plus
        /// IsValidSacrificeTarget, and TotalSacrificeEntityArray uses a 5 radius without it.
        /// SacrificeEntityArray is filled only while generating and stays empty otherwise.
        /// </summary>
        private void OnGameTickMakeListOfNearbyEntities(float dt)
        {
            this.SacrificeEntityArray = Array.Empty<Entity>();
            this.TotalSacrificeEntityArray = Array.Empty<Entity>();

            Entity[] val = Api.World.GetEntitiesAround(Pos.AddCopy(.5f, .5f, .5f).ToVec3d(), 4.5f, 4.5f, (e) =>
            {
                return (e is EntityAgent)
                && (e is not EntityPetRM)
                && (e.HasBehavior<EntityBehaviorHealth>()) && e.GetBehavior<EntityBehaviorHealth>().MaxHealth <= DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH
                && !IsIgnored(e)
                && (e.Alive) && (e.Properties.Attributes != null && !e.Properties.Attributes.IsTrue("isMechanical"))
                && IsValidSacrificeTarget((EntityAgent)e);
            });

            this.TotalSacrificeEntityArray = Api.World.GetEntitiesAround(Pos.AddCopy(.5f, .5f, .5f).ToVec3d(), 5f, 5f, (e) =>
            {
                return (e is EntityAgent)
                && (e is not EntityPetRM)
                && (e.HasBehavior<EntityBehaviorHealth>()) && e.GetBehavior<EntityBehaviorHealth>().MaxHealth <= DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH
                && !IsIgnored(e)
                && (e.Alive) && (e.Properties.Attributes != null && !e.Properties.Attributes.IsTrue("isMechanical"));
            });

            if (!this.IsGeneratingEssence)
            {
                return;
            }
            else
            {
                this.SacrificeEntityArray = val;
            }
        }
        /// <summary>
        /// Sets the flying control on non-players only. DevouringSacrifice and
        /// OnGameTickGenerateEssence use it to hold the victim and to let it go.
        /// </summary>
        protected void ApplyEffectToSacrifice(EntityAgent listedentity, bool flying)
        {

            if (listedentity is not EntityPlayer)
            {
                listedentity.Controls.IsFlying = flying;
                MarkDirty(true);
            }
        }
        /// <summary>
        /// On the server, every active task of the entity is stopped, then a root task aimed at the
        /// entity itself is added, started and removed from the task list again. Entities without
        /// task AI are untouched.
        /// </summary>
        protected void ApplyRootTaskAI(EntityAgent listedentity)
        {
            if (listedentity.HasBehavior<EntityBehaviorTaskAI>())
            {
                if (listedentity.World.Side.IsServer())
                {
                    AiTaskManager taskmngr1 = listedentity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                    if (taskmngr1.ActiveTasksBySlot.Length != 0)
                    {
                        foreach (IAiTask itask in taskmngr1.ActiveTasksBySlot)
                        {
                            if (null != itask)
                            {
                                taskmngr1.StopTask(itask.GetType());
                            }
                        }
                    }

                    // The task needs a JSON config, and a minimal object with only a "code" field
                    // is given for both arguments.
                    var initjsonobj = Newtonsoft.Json.Linq.JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                    var codejson = new JsonObject(initjsonobj);

                    AiTaskSpellEffectRootRM taskstealdarkForRustCrystal = new AiTaskSpellEffectRootRM(listedentity, codejson, codejson)
                    {
                        targetEntity = listedentity
                    };

                    taskmngr1.AddTask(taskstealdarkForRustCrystal);
                    // GetTask returns the first task of this type, which is the one just added
                    // when none remained from an earlier call.
                    AiTaskSpellEffectRootRM task1 = taskmngr1.GetTask<AiTaskSpellEffectRootRM>();
                    task1.targetEntity = listedentity;
                    taskmngr1.ExecuteTask(task1, 0);
                    taskmngr1.RemoveTask(taskstealdarkForRustCrystal);
                }
            }
        }
        /// <summary>
        /// Returns false for another dimension, or when the selection box is at least minDist from
        /// the block centre or at least minVerDist apart vertically. It then casts up to three rays
        /// from the centre to the entity's feet, raised by 0, 0.25 and 0.5. The first ray that hits
        /// no block gives true.
        /// </summary>
        protected virtual bool hasDirectContact(Entity targetEntity, float minDist, float minVerDist)
        {

            if (targetEntity.Pos.Dimension != this.Pos.dimension)
            {
                return false;
            }

            if (targetEntity.Pos == null || targetEntity.SelectionBox == null) return false;

            Cuboidd targetBox = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            tmpPos.Set(Pos).Add(0.5, 0.5, 0.5);

            var dist = targetBox.ShortestDistanceFrom(tmpPos);
            var verdist = Math.Abs(targetBox.ShortestVerticalDistanceFrom(tmpPos.Y));
            if (dist >= minDist || verdist >= minVerDist) return false;

            Vec3d fromPos = tmpPos.Clone();
            Vec3d toPos = new Vec3d(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            const int steps = 3;
            for (int i = 0; i < steps; i++)
            {
                var progress = i * 0.25f;

                fromPos.Y = tmpPos.Y + progress;
                toPos.Y = targetEntity.Pos.Y + progress;

                // Low level toolkit methods to raytrace a block & entity selection
                blockSel = null;
                entitySel = null;
                Api.World.RayTraceForSelection(fromPos, toPos, ref blockSel, ref entitySel);

                if (blockSel == null)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Each config entry must match the whole code path, and "*" stands for any text. For
        /// example, "drifter-*" matches "drifter-normal", but "drifter" matches only "drifter". An
        /// empty list or a missing code means not ignored.
        /// </summary>
        public bool IsIgnored(Entity entity)
        {
            if (DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST.Count() == 0) { return false; }
            if (entity?.Code?.Path is null) return false;
            foreach (string idToIgnore in DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST)
            {
                string pattern = "^" + Regex.Escape(idToIgnore).Replace(@"\*", ".*") + "$";
                if (Regex.IsMatch(entity.Code.Path, pattern))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Checks the entity in turn for being alive, not ignored, having health within the config
        /// limit, not being a pet and not being mechanical. If hasDirectContact fails at the search
        /// radius, a stepped line of sight from the entity to the block centre can still accept it.
        /// </summary>
        protected bool IsValidSacrificeTarget(EntityAgent entity)
        {
            if (entity == null || !entity.Alive) return false;
            if (IsIgnored(entity)) return false;
            if (!entity.HasBehavior<EntityBehaviorHealth>() || entity.GetBehavior<EntityBehaviorHealth>().MaxHealth > DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH) return false;
            if (entity is EntityPetRM) return false;
            if (entity.Properties?.Attributes?.IsTrue("isMechanical") == true) return false;

            if (!hasDirectContact(entity, EssenceGenerateDistanceDarkTick, EssenceGenerateDistanceDarkTick))
            {
                Vec3d start = new Vec3d(Pos.X+ 0.5f, Pos.Y + 0.5f, Pos.Z + 0.5f);
                var end = entity.Pos.XYZ;
                if (!HasLineOfSight(end, start))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Steps from one point toward the other in 0.1-block steps and fails on the first block
        /// with collision boxes that is not the station itself. A 3.0 distance makes 30 samples,
        /// and a zero distance gives true with no samples.
        /// </summary>
        protected bool HasLineOfSight(Vec3d from, Vec3d to)
        {
            // Calculate distance between positions
            Vec3d toVector = to.Clone().Sub(from).Normalize();
            double distance = from.DistanceTo(to);

            // Cast ray from one position to other and count all intersected blocks
            // Step size: We'll use 0.1 blocks per step for accuracy
            double stepSize = 0.1;

            Vec3d testPoint = from.Clone();

            for (double i = 0; i < distance; i += stepSize)
            {
                BlockPos testBlockPos = testPoint.AsBlockPos;
                Block testBlock = Api.World.BlockAccessor.GetBlock(testBlockPos);
                if (testBlock != null && testBlock.CollisionBoxes != null && 
                    testBlock.CollisionBoxes.Length > 0 && testBlock is not BlockStationDevouringVoidRM)
                {
                    return false;
                }
                testPoint.Add(toVector.Clone().Mul(stepSize));
            }

            return true; // If every block is air (no block collision), then we have LOS
        }
        #region SwapRunesUpgradesNexus

        /// <summary>
        /// On the server it counts rune blocks in the 3 by 3 ring at the block's level, where the
        /// centre is the station itself so 8 is every spot, and in the 3 by 3 under it, where 8 of
        /// 9 are enough. Clients are marked dirty only on change, and any side returns the current
        /// flag.
        /// </summary>
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            if (world.Api.Side == EnumAppSide.Server)
            {
                #region NEW Multi-ring system with Runes
                if (pos != null)
                {
                    var platformSearchStart = pos.AddCopy(-1, 0, -1);//get the 8 available for running rune check
                    var platformSearchEnd = pos.AddCopy(1, 0, 1);

                    int countrunes1 = 0;
                    this.BlockAccess.Begin();

                    this.BlockAccess.WalkBlocks(platformSearchStart, platformSearchEnd, delegate (Block block, int x, int y, int z)
                    {
                        if (block.Id == 0) { return; }; //Loaded yet not in memory blocks are null

                        if (block is BlockMagicRuneRM)
                        {
                            countrunes1++;
                        }
                    }, false);

                    var basinSearchStart = pos.AddCopy(-1, -1, -1);//get the 8 available for running rune check
                    var basinSearchEnd = pos.AddCopy(1, -1, 1);

                    int countrunes2 = 0;
                    this.BlockAccess.Begin();

                    this.BlockAccess.WalkBlocks(basinSearchStart, basinSearchEnd, delegate (Block block, int x, int y, int z)
                    {
                        if (block.Id == 0) { return; }; //Loaded yet not in memory blocks are null

                        if (block is BlockMagicRuneRM)
                        {
                            countrunes2++;
                        }
                    }, false);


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
                #endregion
            }


            return CurrentUpgradeRunes;
        }
        /// <summary>
        /// Reads the four blocks two out diagonally and one level up. They are checked as
        /// bloodstone, then mastercraft, advanced and basic, first by code path and then by block
        /// class. The returned tier is 4, 3, 2 or 1 when all four corners match, else 0. The field
        /// only moves from 0 to a tier or from a tier back to 0.
        /// </summary>
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            var returnUpgrade = 0; //0 is base, 1 is basic, 2 advanced ... 4 is level cap

            if (world.Api.Side == EnumAppSide.Server)
            {
                #region NEW Multi-ring system with Runestones (illusion tower)
                if (pos != null)
                {
                    //Illusion Tower Base, Basic Runestone Ring, Advanced Runestone Basin, Masterpiece Runestone Bowl, Bloodstone Goblet 
                    var search1 = pos.AddCopy(-2, 1, -2).AsVec3i;
                    var search2 = pos.AddCopy(2, 1, 2).AsVec3i;
                    var search3 = pos.AddCopy(-2, 1, 2).AsVec3i;
                    var search4 = pos.AddCopy(2, 1, -2).AsVec3i;

                    int basic = 0;
                    int adv = 0;
                    int master = 0;
                    int blood = 0;

                    // All four corners must share the name part before the class check runs. A
                    // mixed set falls through to the last branch and resets the tier to 0.
                    if (world.BlockAccessor.GetBlock(search1.AsBlockPos).Code.Path.Contains("bloodstone") &&
                        world.BlockAccessor.GetBlock(search2.AsBlockPos).Code.Path.Contains("bloodstone") &&
                        world.BlockAccessor.GetBlock(search3.AsBlockPos).Code.Path.Contains("bloodstone") &&
                        world.BlockAccessor.GetBlock(search4.AsBlockPos).Code.Path.Contains("bloodstone")
                        )
                    {
                        if (world.BlockAccessor.GetBlock(search1.AsBlockPos) is BlockBloodstoneRM) { blood++; }
                        if (world.BlockAccessor.GetBlock(search2.AsBlockPos) is BlockBloodstoneRM) { blood++; }
                        if (world.BlockAccessor.GetBlock(search3.AsBlockPos) is BlockBloodstoneRM) { blood++; }
                        if (world.BlockAccessor.GetBlock(search4.AsBlockPos) is BlockBloodstoneRM) { blood++; }


                        if (blood >= 4)
                        {
                            returnUpgrade = 4;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = returnUpgrade; //return level (0-none, 1-basic, 2-advanced etc)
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
                    else if (world.BlockAccessor.GetBlock(search1.AsBlockPos).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(search2.AsBlockPos).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(search3.AsBlockPos).Code.Path.Contains("mastercraft") &&
                        world.BlockAccessor.GetBlock(search4.AsBlockPos).Code.Path.Contains("mastercraft")
                        )
                    {
                        if (world.BlockAccessor.GetBlock(search1.AsBlockPos) is BlockRunestoneRM) { master++; }
                        if (world.BlockAccessor.GetBlock(search2.AsBlockPos) is BlockRunestoneRM) { master++; }
                        if (world.BlockAccessor.GetBlock(search3.AsBlockPos) is BlockRunestoneRM) { master++; }
                        if (world.BlockAccessor.GetBlock(search4.AsBlockPos) is BlockRunestoneRM) { master++; }


                        if (master >= 4)
                        {
                            returnUpgrade = 3;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = returnUpgrade; //return level (0-none, 1-basic, 2-advanced etc)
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
                    else if (world.BlockAccessor.GetBlock(search1.AsBlockPos).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(search2.AsBlockPos).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(search3.AsBlockPos).Code.Path.Contains("advanced") &&
                        world.BlockAccessor.GetBlock(search4.AsBlockPos).Code.Path.Contains("advanced")
                        )
                    {
                        if (world.BlockAccessor.GetBlock(search1.AsBlockPos) is BlockRunestoneRM) { adv++; }
                        if (world.BlockAccessor.GetBlock(search2.AsBlockPos) is BlockRunestoneRM) { adv++; }
                        if (world.BlockAccessor.GetBlock(search3.AsBlockPos) is BlockRunestoneRM) { adv++; }
                        if (world.BlockAccessor.GetBlock(search4.AsBlockPos) is BlockRunestoneRM) { adv++; }


                        if (adv >= 4)
                        {
                            returnUpgrade = 2;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = returnUpgrade; //return level (0-none, 1-basic, 2-advanced etc)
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
                    else if (world.BlockAccessor.GetBlock(search1.AsBlockPos).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(search2.AsBlockPos).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(search3.AsBlockPos).Code.Path.Contains("basic") &&
                        world.BlockAccessor.GetBlock(search4.AsBlockPos).Code.Path.Contains("basic")
                        )
                    {
                        if (world.BlockAccessor.GetBlock(search1.AsBlockPos) is BlockRunestoneRM) { basic++; }
                        if (world.BlockAccessor.GetBlock(search2.AsBlockPos) is BlockRunestoneRM) { basic++; }
                        if (world.BlockAccessor.GetBlock(search3.AsBlockPos) is BlockRunestoneRM) { basic++; }
                        if (world.BlockAccessor.GetBlock(search4.AsBlockPos) is BlockRunestoneRM) { basic++; }


                        if (basic >= 4)
                        {
                            returnUpgrade = 1;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = returnUpgrade; //return level (0-none, 1-basic, 2-advanced etc)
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
                #endregion
            }
            return returnUpgrade;
        }
        #endregion

        /// <summary>
        /// Adds one for a complete rune ring to the tier, so tier 3 with runes gives 4.
        /// </summary>
        public int EssenceGenerationModifier()
        {
            var modifier1 = 0;
            if (this.CurrentUpgradeRunes)
            {
                modifier1 = modifier1 + 1;
            }

            var modifierTotal = this.CurrentUpgradeCap + modifier1;

            return modifierTotal;
        }
        /// <summary>
        /// Sends the message through a packet only when called on the client side, and does nothing
        /// on the server.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }
    }
}
