/*
 * Runs the celestial prism station, which stores essence, adds it over time from sunlight (or from
 * low light once the top tier is built), and spends it on nearby rust crystals. Initialize
 * registers tick listeners split by side. Each second the server re-checks the rune ring and the
 * four corner blocks, and those results set CurrentUpgradeRunes and CurrentUpgradeCap. Those two
 * values then decide the generation interval, the range of the rust sickness search and the info
 * and dialog text. A second inventory slot holds a lacrima vial that trades essence with the
 * station every second, in the direction set by IsInLacrimaStorageMode. State is saved and loaded
 * through the tree attributes and pushed to clients with MarkDirty, where the client draws the
 * renderer, the spin animation, the dialog and the highlights of missing structure blocks.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Vintagestory.GameContent;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.common;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.slot.station;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.entity.behavior;
using dravolor.src.client.dialog;
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.block;
using dravolor.src.client.dialog.stations;
using dravolor.src.util;
using dravolor.src.system;
using dravolor.src.system.traits;
using dravolor.src.system.magic;
using Vintagestory.Server;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Holds essence in StoredEssenceCurrent and works with state kept by its base class: the
    /// leyline link (LeylineBlockPosConnectedStation1), the candidate structures (msPossibleList),
    /// the highlighted structure (msHighlighted), CanSeeMissingBlocks, BlockAccess and invDialog.
    /// Changes to essence are mostly followed by MarkDirty(true), so the client copy, the info box
    /// and any open dialog catch up.
    /// </summary>
    public class BlockEntityStationCelestialPrismRM : BEMSEssenceProviderRM
    {
        // Name
        public static string NAME => "BlockEntityStationCelestialPrismRM";

        // Renderer
        private MagicStationCelestialPrismRendererRM? renderer;

        // Magical Traits
        public MagicalTraitsRM MagicalTraitRM;

        // Timer
        private float oneSecAccum = 0f;

        // Inventory
        public int SlotFuel = 0;
        /// <summary>
        /// Slot indices used by the constructor's slot factory and by OnTickLacrimaTransfer. Index
        /// 1 gets the lacrima slot type, and any other index gets a plain ItemSlot.
        /// </summary>
        public int SlotLacrima = 1;

        // Client Dialog
        private GuiDialogStationCelestialPrismRM? clientDialog;

        // Block Entity Settings
        public bool IsInLacrimaStorageMode { get; set; }
        /// <summary>
        /// Set by RunNexusUpgradeCheckRunes on the server when at least 8 rune blocks sit in the
        /// 3x3 layer on the prism's level or in the layer below it. It is saved in the tree and
        /// read on both sides for the info text, the wider debuff search and
        /// EssenceGenerationModifier.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }

        /// <summary>
        /// Tier 0 to 4, written by RunNexusUpgradeCheckCap from the four corner blocks: 1 for
        /// basic, 2 for advanced, 3 for mastercraft and 4 for moonstone. It picks the sunlight
        /// interval, switches generation to low light at 4, and allows the sneak highlight toggle
        /// only below 4.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }

        /// <summary>
        /// Spending paths check the balance before they subtract, so the code here does not push it
        /// below 0. It is saved and loaded under the NexusStoredEssenceMaxTextOnly key.
        /// </summary>
        public int StoredEssenceCurrent { get; set; }
        /// <summary>
        /// Capacity, set to 10000 in the constructor. It is never written to the tree, so it comes
        /// back as 10000 after every load.
        /// </summary>
        public int StoredEssenceMax { get; set; }

        /// <summary>
        /// Essence moved on each one-second lacrima tick, in whichever direction the storage mode
        /// selects.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }

        public float CurrentEssenceGenerationModifier { get; set; }

        public int EssenceCostAmountManatorch = 4;
        public int EssenceCostTimeManatorch = 30;

        /// <summary>
        /// Light generation adds EssenceGenerateAmountLightTick each time the one-second counter
        /// reaches the interval for the current tier. No tier gives 1 essence per 15 seconds, tiers
        /// 1 to 3 give one per 10, 5 or 3 seconds, and tier 4 gives one per 2 seconds.
        /// </summary>
        public int EssenceGenerateAmountLightTick = 1;
        public int EssenceGenerateTimeLightTimeNoTier = 15;
        public int EssenceGenerateTimeLightTimeTier1 = 10;
        public int EssenceGenerateTimeLightTimeTier2 = 5;
        public int EssenceGenerateTimeLightTimeTier3 = 3;
        public int EssenceGenerateTimeLightTimeTier4 = 2;

        public int EssenceGenerateAmountNeutralRustyDust = 1;
        public int EssenceGenerateTimeNeutralRustyDust = 10;
        public int EssenceGenerateAmountNeutralTemporalFragment = 8;
        public int EssenceGenerateTimeNeutralTemporalFragment = 60;
        public int EssenceGenerateAmountNeutralTemporalGear = 150;
        public int EssenceGenerateTimeNeutralTemporalGear = 300;

        public int EssenceGenerateAmountNeutralLesserArcanus = 20;
        public int EssenceGenerateTimeNeutralLesserArcanus = 120;
        public int EssenceGenerateAmountNeutralGreaterArcanus = 40;
        public int EssenceGenerateTimeNeutralGreaterArcanus = 120;
        public int EssenceGenerateAmountNeutralSuperiorArcanus = 60;
        public int EssenceGenerateTimeNeutralSuperiorArcanus = 120;
        public int EssenceGenerateAmountNeutralCelestialArcanus = 80;
        public int EssenceGenerateTimeNeutralCelestialArcanus = 120;

        /// <summary>
        /// Essence charged when a rust crystal's conversion ticker has already reached its maximum.
        /// Initialize sets the small cost to 50 and the large cost to 500.
        /// </summary>
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        public int EssenceCostForRustCrystalTickForMedium { get; set; }
        public int EssenceCostForRustCrystalTickForLarge { get; set; }

        /// <summary>
        /// Highlight timeout state. Interact starts the timer at 0, and OnGameTickHighlights adds 1
        /// per second and clears the highlights once the count passes 10.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        public int TimerForHighlightReset { get; set; }

        public int EssenceGenerateAmountDarkTick = 3;
        private float EssenceGenerateHPDarkTick = 3;
        public int EssenceGenerateTimeDarkTick = 5;
        public float EssenceGenerateDistanceDarkTick = 5;

        /// <summary>
        /// Tree key under which StoredEssenceCurrent is saved, loaded and passed to the dialog
        /// tree, despite the word max in its name.
        /// </summary>
        protected string NexusStoredEssenceMaxTextOnly { get; } = "blockentity-nexus-storedessencemax_rm";

        protected string NexusInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string NexusInputItemProcessingTimeCurrentTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";

        /// <summary>
        /// Prefix for the inventory ID. Initialize appends the block position, so each placed prism
        /// gets its own ID.
        /// </summary>
        protected string CelestialPrismInventoryIDTextOnly { get; } = "celestialprisminventoryid";

        public virtual string DialogTitle => Lang.Get("CelestialPrism");

        // Animations
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        /// <summary>
        /// Set on both sides by OnGameTickGenerateEssence before the client returns. This lets the
        /// client info box pick the active text even though only the server adds essence.
        /// </summary>
        public bool IsGeneratingEssence { get; set; }
        public long lastOwnPlayerCollideMs { get; private set; }
        /// <summary>
        /// Stamped with the world's elapsed milliseconds at the start of the generation tick and
        /// the crystal tick.
        /// </summary>
        public long lastEntityCollideMs { get; private set; }

        public override string InventoryClassName => "StationCelestialPrismContents";

        /// <summary>
        /// Values set here hold before Initialize and before any tree load. The inventory is built
        /// without an ID or API, and Initialize supplies both through LateInitialize.
        /// </summary>
        public BlockEntityStationCelestialPrismRM()
        {
            MaxSlots = 2;
            StoredEssenceMax = 10000;
            LacrimaTransferAmount = 25;
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
            MagicalTraitRM = new MagicalTraitsRM("none");

            // Slot factory, called once per slot index. Slot 1 gets the lacrima slot type and
            // every other index gets a plain slot.
            inventory = new InventoryGeneric(MaxSlots, null!, null!, delegate (int id, InventoryGeneric self)
            {
                if (id == SlotFuel)
                {
                    return new ItemSlot(self);
                }
                else if (id == SlotLacrima)
                {
                    return new ItemSlotEssenceGeneratorLacrimaLight(self);
                }
                else
                {
                    return new ItemSlot(self);
                }
            }); ;

            // OnSlotModified resyncs the block and any open dialog, and OnInventoryClosed drops
            // the cached dialog. Both mark the chunk modified so the inventory change is saved
            // with it.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        /// <summary>
        /// The order matters. The base call sets Api before anything reads it, then the inventory
        /// gets its position and ID, then the structure list is filled and the tick listeners are
        /// registered. The client-only animator, looping sound and renderer come last.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            inventory.Pos = Pos;
            // Example: a prism at 512000/110/512300 gets the ID
            // "celestialprisminventoryid-512000/110/512300", which keeps inventories at different
            // positions apart.
            inventory.LateInitialize(CelestialPrismInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            // Cost of Producing a Crystal
            EssenceCostForRustCrystalTickForSmall = 50;
            EssenceCostForRustCrystalTickForLarge = 500;

            // Multiblock Structures
            if (Block.Attributes != null)
            {
                // Each entry of the block's multiblockStructuresCaps attribute is deserialized,
                // prepared with InitForUse(0) and added to msPossibleList, which Interact then
                // compares against the world.
                foreach (JsonObject ms in Block.Attributes["multiblockStructuresCaps"].AsArray())
                {
                    MultiblockStructure tempMStructure = ms.AsObject<MultiblockStructure>(null!);
                    tempMStructure.InitForUse(0);
                    msPossibleList.Add(tempMStructure);
                }
            }

            // Add tick (1x Essence Generator Values)
            RegisterGameTickListener(OnGameTickGenerateEssence, 1000, 0); 

            // Add ticks for Tier 2 for Crystals Near
            RegisterGameTickListener(OnGameTickAccumulateRustCrystalTicks, 10000, 150);

            // Add tick for Lacrima Essence Storage Mode toggle on/off
            if (api.World.Side.IsServer())
            {
                // Registered on the server only, once per second. The vial exchange changes saved
                // state, so it happens in one place and reaches clients through MarkDirty.
                RegisterGameTickListener(OnTickLacrimaTransfer, 1000, 0);
            }

            // Add tick for Tier 3 for Rust Sickness Debuff
            if (api.World.Side.IsServer())
            {
                // Every 500 ms after a 1 second delay, the server looks for nearby live players to
                // give rust sickness.
                RegisterGameTickListener(OnTickDebuffRustSickness, 500, 1000);
            }

            // Add tick for Client for Highlights if Multiblock is visible
            if (api.World.Side.IsClient())
            {
                // Client only, once per second each: the highlight timeout and the spin animation
                // check.
                RegisterGameTickListener(OnGameTickHighlights, 1000, 0);
                RegisterGameTickListener(OnClientGameTick, 1000, 0);
            }

            // For Animation/Sound
            if (api.World.Side == EnumAppSide.Client)
            {
                if (animUtil != null)
                {
                    // Rotates the animator by the block shape's Y rotation, so the animated model
                    // lines up with the placed orientation.
                    float rotation = Block.Shape.rotateY;
                    animUtil?.InitializeAnimator("celestialprism", null!, null!, new Vec3f(0f, rotation, 0f));
                }
                // Looping translocate sound with a 2 block range. It is loaded once on the client
                // and disposed in OnBlockRemoved and OnBlockUnloaded.
                translocatingSound = (api as ICoreClientAPI).World.LoadSound(new SoundParams()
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

            // Renderer
            if (api is ICoreClientAPI)
            {
                // The renderer is registered at the AfterBlit stage, and DisposeRenderer
                // unregisters it at the same stage.
                renderer = new MagicStationCelestialPrismRendererRM(api as ICoreClientAPI, Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "magicstationcelestialprismrenderer");
            }
        }

        /// <summary>
        /// A player whose magic-unlocked watched attribute is missing or false sees only the
        /// incomprehension line. Anyone else gets the base info followed by station sections
        /// separated by rule lines.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {
                base.GetBlockInfo(forPlayer, dsc);

                if (Block != null)
                {
                    // Only one leyline link is tracked, so the count is 0 or 1. A count of 1 adds
                    // the full label after the number.
                    int connectedLeylines = 0;

                    if (LeylineBlockPosConnectedStation1 != null)
                    {
                        connectedLeylines++;
                    }
                    if(connectedLeylines == 1)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + connectedLeylines + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + connectedLeylines);
                    }
                    dsc.AppendLine("================================");

                    // Sneaking adds the linked station's name, distance and position. This needs
                    // both a link and a count above 0.
                    if (forPlayer.Entity.Controls.Sneak)
                    {
                        if (LeylineBlockPosConnectedStation1 != null && connectedLeylines > 0)
                        {
                            AddLeylineInfoToInfoBox(LeylineBlockPosConnectedStation1, dsc);
                            dsc.AppendLine("================================");
                        }
                    }
                    string[] essenceText = new string[]
                    {
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-1"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-2"),
                        Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-3"),
                    };
                    if (IsGeneratingEssence) 
                    {
                        essenceText = new string[] 
                        {
                            Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1"),
                            Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2"),
                            Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3"),
                        };
                    }
                    // Cycles through the three lines once per second. Example: at 7500 ms, 7500 /
                    // 1000 = 7.5, which casts to 7, and 7 % 3 = 1, so the second line shows.
                    dsc.AppendLine(essenceText[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", StoredEssenceCurrent, StoredEssenceMax));
                    dsc.AppendLine("================================");

                    // capi is only set on the client, so each of these sections checks the side
                    // first. Cap 0 shows the two runestone hints.
                    if (Api.World.Side.IsClient() && CurrentUpgradeCap == 0) 
                    {
                        IPlayer? invPlayer = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));
                        dsc.AppendLine("================================");
                    }

                    // Cap 4 or more shows the completed message, and caps 1 to 3 show the partial
                    // one.
                    if (Api.World.Side.IsClient() && CurrentUpgradeCap >= 4) 
                    {
                        IPlayer invPlayer = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage4"));
                        dsc.AppendLine("================================");
                    }
                    else if (Api.World.Side.IsClient() && CurrentUpgradeCap > 0) 
                    {
                        IPlayer invPlayer = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));
                        dsc.AppendLine("================================");
                    }
                    // Shown until the rune ring is complete in either layer.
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
        /// Writes two lines for the block at posIn when it is not null. The first gives its placed
        /// name and its distance from this prism, rounded to one decimal. The second gives its
        /// position with X and Z shifted by half the map size. Example: MapSizeX 1024000 and X
        /// 512100 show 100.
        /// </summary>
        public void AddLeylineInfoToInfoBox(Vec3i posIn, StringBuilder dsc)
        {
            if (posIn != null)
            {
                dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z)).GetPlacedBlockName(Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z))) + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) + ", " + posIn.Y + ", " + (posIn.Z - Api.World.BlockAccessor.MapSizeZ / 2) + "</font>");
            }
        }

        /// <summary>
        /// Runs on load and on every client sync. Api is null when the tree is read before
        /// Initialize, so AfterBlocksLoaded only runs once the entity has been set up.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            if (Api != null) 
            {
                inventory.AfterBlocksLoaded(Api.World);
            }

            IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm", 0);
            // Read from the same key that ToTreeAttributes writes to, and 0 when the key is
            // absent. StoredEssenceMax is not read, so it stays at the constructor value.
            StoredEssenceCurrent = tree.GetInt(NexusStoredEssenceMaxTextOnly, 0); 
            // On the client, MarkDirty(true) redraws the block, and an open dialog receives the
            // fresh essence and leyline values.
            if (Api?.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
                if (clientDialog != null)
                {
                    SetDialogValues(clientDialog.Attributes);
                }
            }
        }

        /// <summary>
        /// Writes the inventory as a subtree under "inventory", followed by the saved settings. The
        /// keys must match FromTreeAttributes exactly, or the values reset to their defaults on
        /// load.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;

            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", IsInLacrimaStorageMode);
            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", CurrentUpgradeCap);
            tree.SetInt(NexusStoredEssenceMaxTextOnly, StoredEssenceCurrent);
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Disposes and forgets the base class invDialog, then marks the chunk modified so the
        /// inventory is saved with it.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Re-reads the block at Pos so Block matches the world, then marks the entity dirty,
        /// passing true only on the server. On the client an open dialog is refreshed from the
        /// current values.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            MarkDirty(Api.Side == EnumAppSide.Server);
            if (Api is ICoreClientAPI && clientDialog != null)
            {
                SetDialogValues(clientDialog.Attributes);
            }
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        /// <summary>
        /// Checks run in this order: magic lock, held tool, client sneak toggle, then the dialog.
        /// The method returns true only when a dialog branch is reached.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            // Holding a resonator, proto wand, basic wand or spellcasting item makes the click do
            // nothing here.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
            {
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM
                    || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM
                    )
                {
                    return false;
                }
            }
            // Sneaking below cap 4 toggles the highlights: the first click runs Interact to mark
            // missing blocks and the second clears them. Only the client takes this branch. On the
            // server the call falls through to a dialog branch, which opens nothing there but
            // still returns true.
            if(Api.World.Side == EnumAppSide.Client && CurrentUpgradeCap < 4 && byPlayer.Entity.Controls.Sneak)
            {
                if (CanSeeMissingBlocks && msHighlighted != null)
                {
                    msHighlighted?.ClearHighlights(Api.World, byPlayer);
                    msHighlighted = null;
                    CanSeeMissingBlocks = false;
                }
                else
                {
                    Interact(byPlayer, true);
                    CanSeeMissingBlocks = true;
                }
                return false;
            }
            else if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    // toggleInventoryDialogClient builds the dialog through this callback. The
                    // dialog tree starts with the current essence and leyline link, and
                    // clientDialog is kept so later syncs can update it.
                    toggleInventoryDialogClient(byPlayer, delegate
                    {
                        SyncedTreeAttribute dialogTree = new SyncedTreeAttribute();
                        SetDialogValues(dialogTree);
                        clientDialog = new GuiDialogStationCelestialPrismRM(DialogTitle, this, Inventory, Pos, dialogTree, Api as ICoreClientAPI);
                        return clientDialog;
                    });
                }
                return true;
            }
            else if(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
            {
                return false;
            }
            else
            {
                // Any other held item also opens the dialog on the client.
                if (Api.Side == EnumAppSide.Client)
                {
                    toggleInventoryDialogClient(byPlayer, delegate
                    {
                        SyncedTreeAttribute dialogTree = new SyncedTreeAttribute();
                        SetDialogValues(dialogTree);
                        clientDialog = new GuiDialogStationCelestialPrismRM(DialogTitle, this, Inventory, Pos, dialogTree, Api as ICoreClientAPI);
                        return clientDialog;
                    });
                }
                return true;
            }
        }

        /// <summary>
        /// The leyline key is written only when a link exists, so otherwise the dialog tree has no
        /// entry for it.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetInt(NexusStoredEssenceMaxTextOnly, StoredEssenceCurrent);

            if (LeylineBlockPosConnectedStation1 != null)
            {
                dialogTree.SetVec3i("blockentity-nexus-leylineblockpos-station1_rm", LeylineBlockPosConnectedStation1);
            }
        }

        /// <summary>
        /// Releases the renderer and the looping sound before the base removal runs.
        /// </summary>
        public override void OnBlockRemoved()
        {
            DisposeRenderer();
            translocatingSound?.Dispose();
            base.OnBlockRemoved();
        }

        /// <summary>
        /// The client clears any highlighted structure first so the markers do not outlive the
        /// block. Then both slots drop their contents at the block position, and the base runs with
        /// no player.
        /// </summary>
        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                if (msHighlighted != null)
                {
                    msHighlighted.ClearHighlights(Api.World, byPlayer);
                }
            }
            inventory.DropAll(Pos.ToVec3d());
            base.OnBlockBroken(null);
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            DisposeRenderer();
            translocatingSound?.Dispose();
        }

        /// <summary>
        /// Returns at once once the renderer has been disposed, so removal followed by unload does
        /// not release it twice.
        /// </summary>
        private void DisposeRenderer()
        {
            if (renderer == null) return;
            capi?.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
            renderer.Dispose();
            renderer = null;
        }

        // Packet to close the inventory
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // Packet 1001 closes this inventory for the local player, then closes and disposes the
            // dialog.
            if (packetid == 1001)
            {
                (Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }

        // This is to highlight structure if available when right clicked.
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            // Restarts the 10 second highlight timeout on every call.
            IsTimerForHighlightResetRunning = true;
            TimerForHighlightReset = 0;

            // For each candidate, notFoundDictValues holds the count that InCompleteBlockCount
            // returns, and haveDictValues holds how many times its mismatch callback fired.
            int[] haveDictValues = new int[msPossibleList.Count];
            int[] notFoundDictValues = new int[msPossibleList.Count];
            int possibleStructureIndex = 0;
            BlockPos ownBlock = Pos;
            for (int i = 0; i < msPossibleList.Count; i++)
            {
                int have1 = 0;
                int have2 = msPossibleList[i].InCompleteBlockCount(Api.World, Pos,
                    delegate (Block haveBlock, AssetLocation wantLoc)
                    {
                        have1++;
                    });
                notFoundDictValues[i] = (int)have2;
                haveDictValues[i] = (int)have1;
            }

            // Picks the candidate with the fewest missing blocks. The strict < keeps the earliest
            // index on ties. Example: counts 3, 1, 1 choose index 1.
            int lowestNumFoundOfCompleteBlocks = Int32.MaxValue;
            for (int i = 0; i < msPossibleList.Count; i++)
            {
                if (notFoundDictValues[i] < lowestNumFoundOfCompleteBlocks)
                {
                    lowestNumFoundOfCompleteBlocks = notFoundDictValues[i];
                    possibleStructureIndex = i;
                }
            }
            // If the chosen candidate is missing blocks, it becomes msHighlighted, and the in-game
            // error reports the callback count. The client marks the missing positions, and the
            // method returns false.
            if (notFoundDictValues[possibleStructureIndex] > 0) msHighlighted = msPossibleList[possibleStructureIndex];
            if (notFoundDictValues[possibleStructureIndex] > 0)
            {
                if (haveDictValues[possibleStructureIndex] > 0)
                {
                    capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-essencegenerator-missingrunestone1", haveDictValues[possibleStructureIndex]));
                }
                if (Api.Side == EnumAppSide.Client) msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, ownBlock);
                return false;
            }

            // A complete structure returns true only when the active hotbar slot is empty.
            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Empty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites wildcard block codes in ms.BlockNumbers. Matches are gathered first and renamed
        /// afterwards, because changing a Dictionary while enumerating it throws. Keys for which
        /// WildCardReplace returns null stay as they are.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> toReplace = new Dictionary<AssetLocation, AssetLocation>();
            foreach (KeyValuePair<AssetLocation, int> pair in ms.BlockNumbers)
            {
                AssetLocation newKey = WildcardUtil.WildCardReplace(pair.Key, search, replace);
                if (newKey != null)
                {
                    toReplace.Add(pair.Key, newKey);
                }
            }
            foreach (KeyValuePair<AssetLocation, AssetLocation> replacement in toReplace)
            {
                ChangeKeyInDict(ms.BlockNumbers, replacement.Key, replacement.Value);
            }
        }


        /// <summary>
        /// Moves a value to a new key and returns false if oldKey is absent. An existing newKey is
        /// overwritten, so when two codes are renamed to the same key only the last count remains.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            if (!dict.Remove(oldKey, out TValue value))
                return false;

            dict[newKey] = value;
            return true;
        }

        /// <summary>
        /// Empty override, so no sound handling runs and the base version is not called.
        /// </summary>
        protected override void HandleSoundClient(float dt)
        {
        }

        /// <summary>
        /// Returning false leaves the block's default mesh to the chunk tessellator.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            return false;
        }

        /// <summary>
        /// Runs once per second on both sides. The upgrade checks run first so that the cap used
        /// below is current on the server; on the client they only read the synced values. Admin
        /// blocks fill on both sides, while normal generation happens only on the server.
        /// </summary>
        private void OnGameTickGenerateEssence(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;
            if (Api.World.Side == EnumAppSide.Client)
            {
                HandleSoundClient(dt);
            }

            RunNexusUpgradeCheckRunes(Api.World, Pos);
            RunNexusUpgradeCheckCap(Api.World, Pos);

            // This checks the light level to see if it should be generating.
            if (CurrentUpgradeCap >= 4)
            {
                // Tier 4 inverts the light rule: a sunlight level of 15 or less counts as
                // generating, while lower tiers need 18 or more. Levels 16 and 17 never generate
                // at any tier.
                if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) <= 15)
                {
                    if (!IsGeneratingEssence)
                    {
                        IsGeneratingEssence = true;
                    }
                }
                else
                {
                    if (IsGeneratingEssence)
                    {
                        IsGeneratingEssence = false;
                    }
                }
            }
            else
            {
                if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) >= 18)
                {
                    if (!IsGeneratingEssence)
                    {
                        IsGeneratingEssence = true;
                    }
                }
                else
                {
                    if (IsGeneratingEssence)
                    {
                        IsGeneratingEssence = false;
                    }
                }
            }

            // Admin Block
            if (Block.Code.Path.Contains("-admin-"))
            {
                // A block whose code path contains "-admin-" refills to the maximum on every tick
                // and skips normal generation.
                if (StoredEssenceCurrent < StoredEssenceMax)
                {
                    StoredEssenceCurrent = StoredEssenceMax;
                    MarkDirty(true);
                }
            }
            else
            {
                // Client workaround since I can't get the multiblock to stop breaking on the client.
                if (Api.World.Side.IsClient())
                {
                    return;
                }

                // This checks the light level to see if it should increase.
                if (CurrentUpgradeCap >= 4)
                {
                    if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) <= 15)
                    {
                        // oneSecAccum counts qualifying seconds and is not reset when the light
                        // stops qualifying, so partial progress carries over to the next light
                        // period.
                        oneSecAccum++;
                        int tickAddRate = EssenceGenerateTimeLightTimeTier4;
                        if (oneSecAccum >= tickAddRate)
                        {
                            oneSecAccum = 0f;
                            // At the maximum the counter still resets, so that interval's essence
                            // is dropped rather than queued.
                            if (StoredEssenceCurrent < StoredEssenceMax)
                            {
                                StoredEssenceCurrent = StoredEssenceCurrent + EssenceGenerateAmountLightTick;
                                MarkDirty(true);
                            }
                        }
                    }
                }
                else
                {
                    if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) >= 18)
                    {
                        oneSecAccum++;

                        // Example: cap 2 in full light adds 1 essence every 5 qualifying seconds,
                        // which is 720 per hour, while no tier needs 15 seconds per essence.
                        int tickAddRate = EssenceGenerateTimeLightTimeNoTier;
                        if (CurrentUpgradeCap >= 3)
                        {
                            tickAddRate = EssenceGenerateTimeLightTimeTier3;
                        }
                        else if (CurrentUpgradeCap >= 2)
                        {
                            tickAddRate = EssenceGenerateTimeLightTimeTier2;
                        }
                        else if (CurrentUpgradeCap >= 1)
                        {
                            tickAddRate = EssenceGenerateTimeLightTimeTier1;
                        }

                        if (oneSecAccum >= tickAddRate)
                        {
                            oneSecAccum = 0f;
                            if (StoredEssenceCurrent < StoredEssenceMax)
                            {
                                StoredEssenceCurrent = StoredEssenceCurrent + EssenceGenerateAmountLightTick;
                                MarkDirty(true);
                            }
                        }
                    }
                }


                // This checks if the Essence is maxed out at the StoredEssenceMax int value.
                if (StoredEssenceCurrent > StoredEssenceMax)
                {
                    StoredEssenceCurrent = StoredEssenceMax;
                }
            }
        }

        /// <summary>
        /// Counts seconds since the last Interact. On the 11th tick the highlights clear and the
        /// timer stops until the next Interact.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            // Timer to see how long the block has been right clicked. Otherwise disable highlights so the structure isn't grabby.
            if (IsTimerForHighlightResetRunning)
            {
                TimerForHighlightReset++;
            }

            if (TimerForHighlightReset > 10/*Interact timer more than 10 seconds*/)
            {
                if (Api.World.Side.IsClient())
                {
                    IPlayer? player = capi.World.Player;
                    msHighlighted?.ClearHighlights(Api.World, player);
                    msHighlighted = null;
                }
                IsTimerForHighlightResetRunning = false;
                TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// Checks every second and starts "spin" whenever it is not active, so the animation
        /// resumes after any stop.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            // Animation and Sound
            if (Block != null && animUtil != null)
            {
                if (Api?.World != null)
                {
                    if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                    {
                        animUtil?.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spin",
                            Code = "spin",
                            AnimationSpeed = 0.5f,
                            EaseInSpeed = 100f,
                            EaseOutSpeed = 100f,
                            Weight = 1f,
                            BlendMode = EnumAnimationBlendMode.AddAverage
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Every 10 seconds, with the first run after 150 ms, the server refreshes the rune flag
        /// and scans a 5x5x3 box around the prism: 2 blocks out on X and Z and 1 up and down.
        /// </summary>
        private void OnGameTickAccumulateRustCrystalTicks(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            // Client workaround since I can't get the multiblock to stop breaking on the client.
            if (Api.World.Side.IsClient())
            {
                return;
            }

            RunNexusUpgradeCheckRunes(Api.World, Pos);

            // This ticks the nearby rust crystals while there is enough essence, otherwise resets them.
            if (BlockAccess != null)
            {
                BlockPos posMin = Pos.AddCopy(-2, -1, -2);
                BlockPos posMax = Pos.AddCopy(2, 1, 2);
                BlockAccess.Begin();

                BlockAccess.WalkBlocks(posMin, posMax, delegate (Block block, int x, int y, int z)
                {
                    if (block.Id == 0)
                    {
                        return;
                    }

                    // These store their values in their Block Entity.
                    if (block is BlockElementalCrystalRM)
                    {

                        if (block.Code.Path.Contains("-rust-") && !block.Code.Path.Contains("-unstable-"))
                        {
                            // Only rust crystals that are not unstable qualify. Each rolls 1 to
                            // 100, and 50 or more (51 of the 100 values) lets it act this tick.
                            int spawnChance = Api.World.Rand.Next(1, 101);
                            if (spawnChance >= 50)
                            {
                                // Small Crystal
                                if (block.Code.Path.Contains("-small-"))
                                {
                                    // With enough essence the crystal's ticker advances. The cost
                                    // is charged only on a tick where the ticker had already
                                    // reached its maximum, so essence is paid on completion, not
                                    // per tick. Example: max 10, ticker 10 and essence 60 pays 50,
                                    // and the ticker becomes 11.
                                    if (StoredEssenceCurrent >= EssenceCostForRustCrystalTickForSmall)
                                    {
                                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM be)
                                        {
                                            if (be.TickerForConvertingToElementalCrystalUsingLight >= be.MaxTicksForConvertingToElementalCrystal)
                                            {
                                                StoredEssenceCurrent = StoredEssenceCurrent - EssenceCostForRustCrystalTickForSmall;
                                                MarkDirty(true);
                                            }
                                            be.TickerForConvertingToElementalCrystalUsingLight++;
                                            be.MarkDirty(true);
                                        }
                                    }
                                    else
                                    {
                                        // Without enough essence the ticker resets to 0, so a
                                        // starved crystal loses all its progress.
                                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM be)
                                        {
                                            if (be.TickerForConvertingToElementalCrystalUsingLight > 0)
                                            {
                                                be.TickerForConvertingToElementalCrystalUsingLight = 0;
                                                be.MarkDirty(true);
                                            }
                                        }
                                    }
                                }

                                // Large Crystal
                                if (block.Code.Path.Contains("-large-"))
                                {
                                    // Same rules as small crystals, using the large cost of 500.
                                    if (StoredEssenceCurrent >= EssenceCostForRustCrystalTickForLarge)
                                    {
                                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM be)
                                        {
                                            if (be.TickerForConvertingToElementalCrystalUsingLight >= be.MaxTicksForConvertingToElementalCrystal)
                                            {
                                                StoredEssenceCurrent = StoredEssenceCurrent - EssenceCostForRustCrystalTickForLarge;
                                                MarkDirty(true);
                                            }
                                            be.TickerForConvertingToElementalCrystalUsingLight++;
                                            be.MarkDirty(true);
                                        }
                                    }
                                    else
                                    {
                                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityElementalCrystalRM be)
                                        {
                                            if (be.TickerForConvertingToElementalCrystalUsingLight > 0)
                                            {
                                                be.TickerForConvertingToElementalCrystalUsingLight = 0;
                                                be.MarkDirty(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }, false);
            }
        }

        private void OnTickDebuffRustSickness(float dt)
        {
            // Uses the centre of the block, so the search box is measured from the middle of the
            // prism.
            Vec3d worldPos = Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);

            // If no live player is within the base range and the runes are incomplete, the method
            // returns here.
            Entity[] entnormal = Api.World.GetEntitiesAround(worldPos, RustSicknessRange, RustSicknessRange, e => e is EntityPlayer && e.Alive);

            // Also refreshes CurrentUpgradeRunes, so the range choice below sees the current
            // state. With runes but no player in the base range, the wider search still runs.
            bool runes = RunNexusUpgradeCheckRunes(Api.World, Pos);
            if (entnormal.Length == 0 && !runes)
            {
                return;
            }

            // Debuff reaches further with runes
            if (CurrentUpgradeRunes)
            {
                // The wider search replaces the first result completely.
                entnormal = Api.World.GetEntitiesAround(worldPos, RustSicknessRangeWithRunes, RustSicknessRangeWithRunes, e => e is EntityPlayer && e.Alive);
            }

            if (entnormal != null)
            {
                for (int i = 0; i < entnormal.Count(); i++)
                {
                    Entity ent = (Entity)entnormal.GetValue(i);

                    // Needs to be a player first
                    if (ent is EntityPlayer)
                    {
                        EntityPlayer ep = (EntityPlayer)ent;

                        // Only players whose debuff timer attribute is 5 or less get the packet,
                        // so a player whose timer is still above 5 is not sent it again every 500
                        // ms.
                        if (ep.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) <= 5)
                        {
                            RMHelpers.SendPacketApplyDebuffRustSickness((int)RMEnums.EnumPacketID.ID_UTIL_RS_DEBUFF, ep);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The vial's stored amount lives in its itemstack attributes, and only the light vial code
        /// takes part in the exchange.
        /// </summary>
        private void OnTickLacrimaTransfer(float dt)
        {
            if (inventory[SlotLacrima].Empty)
            {
                return;
            }

            ItemStack items = inventory[SlotLacrima].Itemstack;
            // A vial without the attribute is given 0 and the tick ends there, so the exchange
            // begins on the next second.
            if (!items.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                items.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                inventory[SlotLacrima].MarkDirty();
                return;
            }

            // Storage mode fills the vial. 25 essence moves when the vial is below the configured
            // maximum and the station holds at least 25.
            if (IsInLacrimaStorageMode)
            {
                if (items.Collectible.Code.Path.Equals("toolessencelacrima-light"))
                {
                    if (items.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) < DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE && StoredEssenceCurrent > 0 && StoredEssenceCurrent >= LacrimaTransferAmount)
                    {
                        items.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", items.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) + LacrimaTransferAmount);
                        StoredEssenceCurrent = StoredEssenceCurrent - LacrimaTransferAmount;
                        inventory[SlotLacrima].MarkDirty();
                        MarkDirty(true);
                    }
                }
            }

            // This is a separate check, but the flag does not change between the two, so each tick
            // moves essence in one direction only.
            if (!IsInLacrimaStorageMode)
            {
                if (items.Collectible.Code.Path.Equals("toolessencelacrima-light"))
                {
                    // Drain mode moves up to 25 per second while the vial holds at least 25 and the
                    // station is below its maximum. For example, at 9990 only 10 is moved, so the
                    // station reaches 10000.
                    if (items.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) > 0 && StoredEssenceCurrent < StoredEssenceMax && items.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) >= LacrimaTransferAmount)
                    {
                        int transferAmount = Math.Min(LacrimaTransferAmount, StoredEssenceMax - StoredEssenceCurrent);
                        items.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", items.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0) - transferAmount);
                        StoredEssenceCurrent = StoredEssenceCurrent + transferAmount;
                        inventory[SlotLacrima].MarkDirty();
                        MarkDirty(true);
                    }
                }
            }
        }

        // Main
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            // Only the server counts runes and updates the flag. Both sides then return the
            // current CurrentUpgradeRunes value, which on the client is the synced one.
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    // 3x3 around it on the same level. Does not include air
                    BlockPos posMin = pos.AddCopy(-1, 0, -1);
                    BlockPos posMax = pos.AddCopy(1, 0, 1);
                    int countrunes1 = 0;
                    BlockAccess.Begin();
                    BlockAccess.WalkBlocks(posMin, posMax, delegate (Block block, int x, int y, int z)
                    {
                        // Ignore Air
                        if (block.Id == 0) 
                        {
                            return;
                        }
                        // 0, 1, 2, 3, 4, 5, 6, 7 = 8 Runes Possible

                        // Gets all the runestones
                        if (block is BlockMagicRuneRM)
                        {
                            countrunes1++;
                        }
                    });

                    // Second pass over the 3x3 layer directly below, which includes the block
                    // under the prism, so all 9 positions can count there.
                    BlockPos posMin2 = pos.AddCopy(-1, -1, -1);
                    BlockPos posMax2 = pos.AddCopy(1, -1, 1);
                    int countrunes2 = 0;
                    BlockAccess.Begin();
                    BlockAccess.WalkBlocks(posMin2, posMax2, delegate (Block block, int x, int y, int z)
                    {
                        // Ignore Air
                        if (block.Id == 0) 
                        {
                            return;
                        }
                        // 0, 1, 2, 3, 4, 5, 6, 7 = 8 Runes Possible

                        // Gets all the runestones
                        if (block is BlockMagicRuneRM)
                        {
                            countrunes2++;
                        }
                    });

                    // Eight or more runes in either layer set the flag. MarkDirty fires only when
                    // the value flips, so a steady state sends nothing.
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
            if(CurrentUpgradeRunes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Main
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            // Returns the tier found on this call. It is 0 on the client or when the corners match
            // no tier.
            int rustOrMasterminesPoolUpgrade = 0;

            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    // The four corners of a 5x5 square one level above the prism.
                    BlockPos? p = pos.AddCopy(-2, 1, -2);
                    BlockPos? p2 = pos.AddCopy(2, 1, 2);
                    BlockPos? p3 = pos.AddCopy(-2, 1, 2);
                    BlockPos? p4 = pos.AddCopy(2, 1, -2);

                    int int1 = 0;
                    int int2 = 0;
                    int int3 = 0;
                    int int4 = 0;

                    // Tiers are tried from best to worst by block code: all four corners must
                    // contain the same keyword, and each must also be of the right block class.
                    // Corners with mixed keywords match no tier, and the cap resets to 0.
                    if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)).Code.Path.Contains("moonstone") &&
                        world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)).Code.Path.Contains("moonstone") &&
                        world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)).Code.Path.Contains("moonstone") &&
                        world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)).Code.Path.Contains("moonstone"))
                    {
                        // Gets all the moonstones
                        if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)) is BlockMoonstoneRM) 
                        {
                            int4++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)) is BlockMoonstoneRM) 
                        {
                            int4++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)) is BlockMoonstoneRM) 
                        {
                            int4++;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)) is BlockMoonstoneRM) 
                        {
                            int4++;
                        }
                        if (int4 >= 4)
                        {
                            rustOrMasterminesPoolUpgrade = 4;
                            // The cap is written only while it is 0, so a different complete tier
                            // replaces an existing one only after a tick that resets it to 0.
                            // MarkDirty(false) syncs without asking the client to redraw.
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = rustOrMasterminesPoolUpgrade;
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
                    else if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)).Code.Path.Contains("mastercraft"))
                    {
                        // Gets all the runestones
                        if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)) is BlockRunestoneRM)
                        {
                            int3 = int3 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)) is BlockRunestoneRM)
                        {
                            int3 = int3 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)) is BlockRunestoneRM)
                        {
                            int3 = int3 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)) is BlockRunestoneRM)
                        {
                            int3 = int3 + 1;
                        }
                        if (int3 >= 4)
                        {
                            rustOrMasterminesPoolUpgrade = 3;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = rustOrMasterminesPoolUpgrade;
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
                    else if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)).Code.Path.Contains("advanced"))
                    {
                        // Gets all the runestones
                        if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)) is BlockRunestoneRM)
                        {
                            int2 = int2 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)) is BlockRunestoneRM)
                        {
                            int2 = int2 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)) is BlockRunestoneRM)
                        {
                            int2 = int2 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)) is BlockRunestoneRM)
                        {
                            int2 = int2 + 1;
                        }
                        if (int2 >= 4)
                        {
                            rustOrMasterminesPoolUpgrade = 2;
                            if(CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = rustOrMasterminesPoolUpgrade;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if(CurrentUpgradeCap > 0)
                            {
                                CurrentUpgradeCap = 0;
                                MarkDirty(false);
                            }
                        }
                    }
                    else if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)).Code.Path.Contains("basic"))
                    {
                        // Gets all the runestones
                        if (world.BlockAccessor.GetBlock(new BlockPos(p.X, p.Y, p.Z, 0)) is BlockRunestoneRM)
                        {
                            int1 = int1 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, 0)) is BlockRunestoneRM)
                        {
                            int1 = int1 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p3.X, p3.Y, p3.Z, 0)) is BlockRunestoneRM)
                        {
                            int1 = int1 + 1;
                        }
                        if (world.BlockAccessor.GetBlock(new BlockPos(p4.X, p4.Y, p4.Z, 0)) is BlockRunestoneRM)
                        {
                            int1 = int1 + 1;
                        }
                        if (int1 >= 4)
                        {
                            rustOrMasterminesPoolUpgrade = 1;
                            if (CurrentUpgradeCap == 0)
                            {
                                CurrentUpgradeCap = rustOrMasterminesPoolUpgrade;
                                MarkDirty(false);
                            }
                        }
                        else
                        {
                            if(CurrentUpgradeCap > 0)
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
            return rustOrMasterminesPoolUpgrade;
        }

        public bool IsCurrentlyGeneratingEssence()
        {
            return true;
        }

        // This is the max value possible
        public int EssenceGenerationModifier()
        {
            // The result is the cap plus one for runes, from 0 to 5. Example: cap 3 with runes
            // gives 4.
            int value = 0;

            if (CurrentUpgradeRunes)
            {
                value = value + 1;
            }
            return CurrentUpgradeCap + value;
        }

        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            // Only the client sends the message packet, so on the server the call does nothing.
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }
    }
}
