/*
 * Runs a station block that gathers essence on a once-a-second server tick, at a rate set by the
 * sunlight level and by the ring of upgrade stones placed two blocks out on the diagonals one
 * level up. Several timers share the stored essence: one generates it, one moves it to or from the
 * item in the lacrima slot, one spends it to advance nearby rust crystals, and one applies rust
 * sickness to living players in range. The three upgrade flags are computed on the server, saved
 * to the tree attributes and synced, so client-side info text and dialogs read the last values the
 * server sent. On the client, sneak-clicking an incomplete structure highlights the wrong corner
 * stones, and a one-second tick clears them after about eleven seconds.
 */
using dravolor.src.client.dialog.stations;
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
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


namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Block entity for the prism; stored essence, its maximum and the sync key for the dialog come
    /// from the base class, and every tick handler here reads or writes that shared pool.
    /// </summary>
    public class BlockEntityStationCelestialPrismRM : BEMSEssenceProviderRM
    {
        // Made a Member Field
        private MagicStationCelestialPrismRendererRM renderer;
        // Sets the Magic Trait for the Block
        public MagicalTraitsRM MagicalTraitRM;
        // Client Side Dialog
        private GuiDialogStationCelestialPrismRM clientDialog;

        // Can set this to whatever unique id is needed (this should be unique)
        // for this block at least
        private const int CELESTIALPRISM_HIGHLIGHT_SLOT = 9415;

        /// <summary>
        /// Persisted under the "nexus" keys in the tree attributes. When true, essence flows from
        /// the machine into the lacrima item; when false, it flows from the item into the machine.
        /// </summary>
        public bool IsInLacrimaStorageMode { get; set; }
        /// <summary>
        /// True once at least eight magic runes fill either the 3x3 ring at the prism's height or
        /// the 3x3 layer below it. This is set only by the server-side rune check, and the client
        /// gets it through sync.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }
        /// <summary>
        /// Upgrade tier from the corner stones: 0 none, 1 basic, 2 advanced, 3 mastercraft, 4
        /// moonstone. Tier 4 swaps the generation rule from bright sunlight to darkness.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }
        /// <summary>
        /// Not saved to the tree attributes. It is recomputed every second by the generation tick
        /// on both sides, and a change triggers a redraw.
        /// </summary>
        public bool MultiblockStructureComplete { get; set; }

        /// <summary>
        /// Slot indexes that the inventory factory in the constructor uses to choose each slot's
        /// type. The lacrima transfer tick reads the second one.
        /// </summary>
        public int SlotFuel = 0;
        public int SlotLacrima = 1;


        /// <summary>
        /// Counts generation ticks rather than real time, because it goes up by 1 per one-second
        /// tick whatever dt is. It is only reset when it reaches the current tier's threshold, so
        /// the count carries over periods when the light is out of range.
        /// </summary>
        private float oneSecAccum = 0f;
        public int EssenceCostAmountManatorch = 4;
        public int EssenceCostTimeManatorch = 30;
        /// <summary>
        /// Generation grants this amount once the tick count reaches the tier's time. For example,
        /// with a tier-2 ring in bright light, one essence is added every 5 ticks, which is about 5
        /// seconds.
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
        public int EssenceGenerateAmountDarkTick = 3;
        public int EssenceGenerateTimeDarkTick = 5;
        public float EssenceGenerateDistanceDarkTick = 5f;
        /// <summary>
        /// Upper bound on how much essence moves between the machine and the lacrima item in one
        /// one-second transfer tick. It is set to 100 in the constructor.
        /// </summary>
        public int LacrimaTransferAmount { get; set; }
        /// <summary>
        /// Updated to the world's elapsed milliseconds at the start of both the generation tick and
        /// the crystal tick.
        /// </summary>
        public long lastEntityCollideMs { get; private set; }

        /// <summary>
        /// The four corner offsets, two blocks out diagonally and one block up, that must hold
        /// matching runestones. The upgrade-cap check reads the same four positions.
        /// </summary>
        private static readonly List<Vec3i> UpgradeRunestones = new List<Vec3i>
        {
            new Vec3i(-2, 1, -2),
            new Vec3i(2, 1, 2),
            new Vec3i(-2, 1, 2),
            new Vec3i(2, 1, -2)
        };

        // These belong to the block not the item. Why? Wish I knew but I don't like it.
        public int EssenceCostForRustCrystalTickForSmall { get; set; }
        /// <summary>
        /// The crystal tick reads only the small and large costs, which are set in Initialize.
        /// Crystal paths that contain neither "-small-" nor "-large-" are skipped.
        /// </summary>
        public int EssenceCostForRustCrystalTickForMedium { get; set; }
        public int EssenceCostForRustCrystalTickForLarge { get; set; }
        /// <summary>
        /// This timer is started by Interact and advanced once per second by the client highlight
        /// tick. When it passes 10, the highlights are cleared.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        public int TimerForHighlightReset { get; set; }

        // Boolean Flags
        public bool IsGeneratingEssence { get; set; }

        // Server Side Inventory Handler Overrides 
        public override string InventoryClassName => "StationCelestialPrismContents";
        /// <summary>
        /// Prefix for the inventory id. Initialize appends the block position so that each prism
        /// has its own inventory.
        /// </summary>
        protected string CelestialPrismInventoryIDTextOnly { get; } = "celestialprisminventoryid";
        public static string NAME { get; } = $"{nameof(BlockEntityStationCelestialPrismRM)}";
        public virtual string DialogTitle => Lang.Get("CelestialPrism");

        // I did this because I am bad at C sharp
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        /// <summary>
        /// Builds a two-slot inventory whose slot types are chosen by index, then hooks its modify,
        /// open and close events. Api is not set yet at this point, so the world-dependent setup
        /// waits for Initialize.
        /// </summary>
        public BlockEntityStationCelestialPrismRM()
        {
            MaxSlots = 2;
            LacrimaTransferAmount = 100;
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
            MagicalTraitRM = new MagicalTraitsRM("none");

            inventory = new InventoryGeneric(MaxSlots, null, null, ((int id, InventoryGeneric self) =>
            {
                // Slot 0 is an output slot, which the station does not fill or drain in any of its
                // ticks.
                if (id == SlotFuel) // Fuel SLot
                {
                    return new ItemSlotOutput(self);
                }
                else if (id == SlotLacrima) // Lacrima Slot
                {
                    // Slot 1 holds the lacrima item whose stored essence the transfer tick reads
                    // and writes.
                    return new dravolor.src.common.slot.station.ItemSlotEssenceGeneratorLacrimaLight(self);
                }
                else // Just in case
                {
                    return new ItemSlotOutput(self);
                }
            }));

            // Any slot change refreshes the cached block, syncs, and updates an open client
            // dialog.
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        /// <summary>
        /// Binds the inventory to this position, sets the crystal costs and registers the timers.
        /// The generation and crystal ticks run on both sides and return early where needed.
        /// Transfer and sickness are server-only, while highlights, animation, sound and the
        /// renderer are client-only.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;
            inventory.Pos = Pos;
            // The id is the prefix plus "-X/Y/Z". For example, a prism at 10,64,-3 gets
            // "celestialprisminventoryid-10/64/-3".
            inventory.LateInitialize(CelestialPrismInventoryIDTextOnly + "-" + this.Pos.X + "/" + this.Pos.Y + "/" + this.Pos.Z, api);
            EssenceCostForRustCrystalTickForSmall = 50;
            EssenceCostForRustCrystalTickForLarge = 500;

            // Runs every 1000 ms. The generation step assumes one call per second, since its
            // counter adds 1 per call.
            RegisterGameTickListener(OnGameTickGenerateEssence, 1000);
            // Runs every 10 seconds after a 150 ms initial delay, and spends essence on nearby
            // rust crystals.
            RegisterGameTickListener(OnGameTickAccumulateRustCrystalTicks, 10000, 150);

            // used to remove essence AFTER all of the generators generate essence
            if (api.World.Side.IsServer())
            {
                RegisterGameTickListener(OnTickLacrimaTransfer, 1000);
                // Runs every 500 ms, with the first run delayed by 1000 ms.
                RegisterGameTickListener(OnTickDebuffRustSickness, 500, 1000);
            }

            if (api.World.Side.IsClient())
            {
                // Runs once a second so that highlights can be cleared about 11 seconds after
                // Interact starts the timer.
                RegisterGameTickListener(OnGameTickHighlights, 1000);
                // Starts the spin animation once the animator is ready.
                RegisterGameTickListener(OnClientGameTick, 1000);
            }

            // Animations
            if (api.World.Side == EnumAppSide.Client)
            {
                if (animUtil != null)
                {
                    // Takes the block shape's Y rotation so the animator faces the same way as the
                    // placed block.
                    float rot = this.Block.Shape.rotateY;

                    animUtil?.InitializeAnimator("celestialprism", null, null, new Vec3f(0, rot, 0));
                }

                // The sound is loaded as a looping 0.5-volume clip with a 2-block range, placed at
                // the block position. It is not disposed on finish, so the same instance can be
                // reused.
                translocatingSound = (api as ICoreClientAPI).World.LoadSound(
                    new SoundParams()
                    {
                        Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                        ShouldLoop = true,
                        Position = Pos.ToVec3f(),
                        RelativePosition = false,
                        DisposeOnFinish = false,
                        Volume = 0.5f,
                        Range = 2f,
                    }
                );
            }

            // Call the renderer for the model
            if (api is ICoreClientAPI)
            {
                // The renderer is registered at the AfterBlit stage, and DisposeRenderer
                // unregisters it at that same stage.
                renderer = new MagicStationCelestialPrismRendererRM(api as ICoreClientAPI, Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "magicstationcelestialprismrenderer");
            }
        }

        /// <summary>
        /// Players without the magic-unlocked watched attribute see only a single "beyond
        /// comprehension" line. Everyone else sees base info, then a status line that cycles each
        /// second, the essence amount, and hints about runestones, runes and breaking.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Both the attribute's presence and its true value are required. A player whose flag
            // exists but is false is also blocked.
            if (!((((Entity)forPlayer.Entity)).WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")) ||
                !((((Entity)forPlayer.Entity)).WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));

            }
            else
            {
                base.GetBlockInfo(forPlayer, dsc);

                if(this.Block != null){

                    // These are the three idle lines, which are shown when the machine is not
                    // generating.
                    string[] idleMessages = new string[]
{
                Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-1"),
                Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-2"),
                Lang.Get("dravolor:blockinfo-essencegenerator-infoidle-3"),
};
                    string[] tickedMessagesAtDarkness = idleMessages;

                    if (this.IsGeneratingEssence)
                    {
                        tickedMessagesAtDarkness = new string[]
                        {
                Lang.Get("dravolor:blockinfo-essencegenerator-infoon-1"),
                Lang.Get("dravolor:blockinfo-essencegenerator-infoon-2"),
                Lang.Get("dravolor:blockinfo-essencegenerator-infoon-3"),
                        };
                    }

                    // The index is elapsed whole seconds modulo 3. For example, at 7,500 ms the
                    // result is 7 % 3 = 1, which selects the second line, so the text rotates once
                    // per second.
                    dsc.AppendLine((Api.World.ElapsedMilliseconds / 1000)  % 3 == 0 ? tickedMessagesAtDarkness[0] : ((Api.World.ElapsedMilliseconds / 1000)  % 3 == 1 ? tickedMessagesAtDarkness[1] : tickedMessagesAtDarkness[2]));

                    // Displays the essence level
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-essence", this.StoredEssenceCurrent, this.StoredEssenceMax));

                    dsc.AppendLine("================================");


                    // The runestone hints depend on the synced cap and appear only on the client.
                    // Cap 0 gives the two placement hints, 4 or more gives the fourth message, and
                    // 1 to 3 gives the third.
                    if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap == 0)
                    {
                        IPlayer playerPreferences = this.capi.World.Player;

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage1"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage2"));

                        dsc.AppendLine("================================");
                    }
                    else if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap >= 4)
                    {
                        IPlayer playerPreferences = this.capi.World.Player;

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage4"));

                        dsc.AppendLine("================================");
                    }
                    else if (this.Api.World.Side.IsClient() && this.CurrentUpgradeCap > 0)
                    {
                        IPlayer playerPreferences = this.capi.World.Player;

                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-runestonemessage3"));

                        dsc.AppendLine("================================");
                    }

                    // This hint is shown until the server-side rune check has found eight runes
                    // and synced the flag.
                    if (!this.CurrentUpgradeRunes)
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
        /// Loads the inventory and the three persisted upgrade flags. The key names must match
        /// ToTreeAttributes exactly, otherwise the values fall back to false, false and 0.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // During the first load Api can still be null. In that case the post-load resolve of
            // the inventory's item stacks is skipped here.
            if (Api != null) inventory.AfterBlocksLoaded(Api.World);

            this.IsInLacrimaStorageMode = tree.GetBool("blockentity-nexus-islacrimastoragemode_rm", false);
            this.CurrentUpgradeRunes = tree.GetBool("blockentity-nexus-currentupgrade-runes_rm", false);
            this.CurrentUpgradeCap = tree.GetInt("blockentity-nexus-currentupgrade-cap_rm", 0);


            // On the client a sync arrives through this method, so it redraws and pushes the new
            // essence value into an open dialog.
            if (Api?.Side == EnumAppSide.Client)
            {
                this.MarkDirty(true); // This might be needed to sync client

                if (clientDialog != null)
                {
                    SetDialogValues(clientDialog.Attributes);
                }
            }
        }

        /// <summary>
        /// Writes the inventory as a sub-tree named "inventory" plus the three flags.
        /// MultiblockStructureComplete and IsGeneratingEssence are left out because the generation
        /// tick recomputes them every second.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invtree = new TreeAttribute();

            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;

            tree.SetBool("blockentity-nexus-islacrimastoragemode_rm", this.IsInLacrimaStorageMode);
            tree.SetBool("blockentity-nexus-currentupgrade-runes_rm", this.CurrentUpgradeRunes);
            tree.SetInt("blockentity-nexus-currentupgrade-cap_rm", this.CurrentUpgradeCap);

        }


        private void OnInvOpened(IPlayer player) { }


        /// <summary>
        /// Drops the reference to the closed dialog so that the next right-click builds a fresh
        /// one.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;

            // Only done because lit hat block apparently caches the position per unloaded chunk. This caused it to have a light level and not unload for as long as the chunk was loaded
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Refreshes the cached Block from the world so block info reflects the current state. The
        /// MarkDirty argument is true only on the server.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            // Force sync block info in tool tip
            Block = Api.World.BlockAccessor.GetBlock(Pos);

            MarkDirty(Api.Side == EnumAppSide.Server); // Save useful info for getBlockInfo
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
        /// Order matters. Magic access is checked first, then the listed tools, then the
        /// client-side sneak toggle for highlights, and only then does the dialog open. A false
        /// return leaves the interaction unhandled by this block.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!(((Entity)byPlayer.Entity).WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")) ||
                !(((Entity)byPlayer.Entity).WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            // A resonator, proto wand, basic wand or staff in hand makes the block decline the
            // click.
            if (!(byPlayer.Entity.RightHandItemSlot.Empty) &&
                byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is not null) &&
                (((byPlayer.Entity.RightHandItemSlot.Itemstack.Item is common.item.ItemToolResonatorRM) ||
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is common.item.tool.spellcasting.ItemToolProtoWandRM) ||
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is common.item.tool.spellcasting.ItemToolBasicWandRM)) ||
                (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is common.item.tool.spellcasting.ItemToolStaffRM)))
            {
                return false;
            }

            // This branch runs only on the client, while the structure is incomplete. The first
            // sneak-click checks the structure and highlights the missing stones, and the next one
            // clears them.
            if (this.Api.World.Side.IsClient() && byPlayer.Entity.Controls.Sneak && !this.MultiblockStructureComplete)
            {
                if (this.CanSeeMissingBlocks)
                {
                    this.ClearCelestialPrismHighlights(byPlayer);
                    this.CanSeeMissingBlocks = false;
                }
                else
                {
                    this.Interact(byPlayer, true);
                    this.CanSeeMissingBlocks = true;
                }

                return false;
            }

            // With an empty hand the dialog is toggled on the client, and true is returned on both
            // sides so the click counts as handled.
            if (byPlayer.Entity.RightHandItemSlot.Empty)
            {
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
            else
            {
                // Any other held stack, including a block, also opens the dialog.
                if (!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is common.item.tool.spellcasting.ItemToolStaffRM))
                {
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

            return false;
        }


        /// <summary>
        /// Only the current essence is copied into the dialog tree, under the base class's key.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetInt(StoredEssenceCurrentTextOnly, StoredEssenceCurrent);
        }


        /// <summary>
        /// Removal and breaking free the client renderer and any open dialog before the base logic
        /// runs. Unloading frees only the renderer.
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


        public override void OnBlockUnloaded()
        {
            DisposeRenderer();

            base.OnBlockUnloaded();
        }


        /// <summary>
        /// When the server sends the Close packet, the client closes this inventory for its player
        /// and disposes of the dialog.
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
        /// Starts the highlight-reset timer at 0, then checks the corner stones. If any are missing
        /// or mismatched, it shows an error with the total count, highlights them and returns
        /// false. A complete structure returns true only when the active hotbar slot is empty.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            this.IsTimerForHighlightResetRunning = true;
            this.TimerForHighlightReset = 0;

            // Check if the multiblock structure is complete. If not, highlight missing blocks and return.
            var missingBlocks = GetMissingCelestialPrismBlocks();
            if (missingBlocks.Count > 0)
            {
                // Sums the positions across all categories. Because every entry uses the
                // "runestone" key, this is the size of that single list, between 1 and 4.
                int totalMissing = 0;
                foreach (var list in missingBlocks.Values)
                {
                    totalMissing += list.Count;
                }

                // The in-game error can only be shown where a client API exists, which is only on
                // the client.
                if (this.capi != null)
                {
                    this.capi.TriggerIngameError(this, "incomplete", Lang.Get("<strong>Incomplete oculus frame, {0} blocks are missing or wrong.</strong>", totalMissing));
                }

                this.HighlightMissingCelestialPrismBlocks(byPlayer, missingBlocks);

                return false;
            }

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if(slot.Empty){
                return true;
            }

            return false;

        }

        protected override void HandleSoundClient(float dt)
        {
        }

        /// <summary>
        /// Returns positions grouped by a category key, and an empty map means the structure is
        /// complete. A corner fails when it is not a runestone or moonstone or has no recognised
        /// tier, and when all four are valid but their tiers differ, all four are flagged.
        /// </summary>
        private Dictionary<string, List<BlockPos>> GetMissingCelestialPrismBlocks()
        {
            Dictionary<string, List<BlockPos>> missingBlocks = new Dictionary<string, List<BlockPos>>();
            bool isEveryBlockAnyRunestone = true;
            string requiredRunestoneTier = null;
            bool hasMultipleRunestoneTiers = false;
            List<BlockPos> runestonePositions = new List<BlockPos>();

            // The first corner with a valid tier sets the reference tier, and each later corner is
            // compared against it.
            foreach (Vec3i upgradeRunestone in BlockEntityStationCelestialPrismRM.UpgradeRunestones)
            {
                BlockPos runestonePos = this.Pos.AddCopy(upgradeRunestone.X, upgradeRunestone.Y, upgradeRunestone.Z);
                runestonePositions.Add(runestonePos);

                Block requiredBlock = this.Api.World.BlockAccessor.GetBlock(runestonePos);
                if (!(requiredBlock is dravolor.src.common.block.BlockRunestoneRM || requiredBlock is BlockMoonstoneRM))
                {
                    isEveryBlockAnyRunestone = false;
                    AddMissingCelestialPrismBlock(missingBlocks, "runestone", runestonePos);
                    continue;
                }

                string currentRunestoneTier = this.GetCelestialPrismRunestoneTier(requiredBlock);
                if (currentRunestoneTier == null)
                {
                    isEveryBlockAnyRunestone = false;
                    AddMissingCelestialPrismBlock(missingBlocks, "runestone", runestonePos);
                    continue;
                }

                if (requiredRunestoneTier == null)
                {
                    requiredRunestoneTier = currentRunestoneTier;
                    continue;
                }

                if (!requiredRunestoneTier.Equals(currentRunestoneTier))
                {
                    hasMultipleRunestoneTiers = true;
                }
            }

            // A tier mismatch is only reported when every corner holds a tiered runestone. For
            // example, three basic stones and one advanced stone flag all four corners, but basic,
            // basic, advanced plus a plain stone flags only the plain stone.
            if (isEveryBlockAnyRunestone && hasMultipleRunestoneTiers)
            {
                foreach (BlockPos runestonePos in runestonePositions)
                {
                    AddMissingCelestialPrismBlock(missingBlocks, "runestone", runestonePos);
                }
            }

            return missingBlocks;
        }

        /// <summary>
        /// Reads the tier from a substring of the block code path, checking moonstone first, then
        /// mastercraft, advanced and basic. A path with none of these, or a null block or code,
        /// returns null.
        /// </summary>
        private string GetCelestialPrismRunestoneTier(Block blockIn)
        {
            if (blockIn?.Code == null)
            {
                return null;
            }

            if (blockIn.Code.Path.Contains("moonstone"))
            {
                return "moonstone";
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
        /// Creates the list for a category the first time it is used, and skips a position that is
        /// already listed. The duplicate test relies on BlockPos value equality.
        /// </summary>
        private void AddMissingCelestialPrismBlock(Dictionary<string, List<BlockPos>> missingBlocksIn, string blockTypeIn, BlockPos blockPosIn)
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
        /// Clears the highlights by sending an empty list to the same highlight slot number, which
        /// replaces whatever that slot showed before.
        /// </summary>
        private void ClearCelestialPrismHighlights(IPlayer byPlayer)
        {
            if (byPlayer is null)
            {
                return;
            }

            this.Api.World.HighlightBlocks(byPlayer, CELESTIALPRISM_HIGHLIGHT_SLOT, new List<BlockPos>(), EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary);
        }

        /// <summary>
        /// Builds two parallel lists so that the colour at index i belongs to block i. Each colour
        /// comes from the category key, so all positions in one category share a colour.
        /// </summary>
        private void HighlightMissingCelestialPrismBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
        {
            List<BlockPos> highlightBlocks = new List<BlockPos>();
            List<int> highlightColor = new List<int>();

            foreach (KeyValuePair<string, List<BlockPos>> missingBlockEntry in missingBlocksIn)
            {
                int color = RMUtilities.GetHighlightColor(missingBlockEntry.Key);
                foreach (BlockPos missingBlockPos in missingBlockEntry.Value)
                {
                    highlightBlocks.Add(missingBlockPos);
                    highlightColor.Add(color);
                }
            }

            // Sends absolute positions at full 1f scale under this block's highlight slot,
            // replacing any earlier highlight in that slot.
            this.Api.World.HighlightBlocks(byPlayer, CELESTIALPRISM_HIGHLIGHT_SLOT, highlightBlocks, highlightColor, EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary, 1f);
        }

        private bool IsCelestialPrismMultiblockComplete()
        {
            return GetMissingCelestialPrismBlocks().Count == 0;
        }

        /// <summary>
        /// Stores the structure state only when it changes, and marks the block dirty with a redraw
        /// so the flag reaches the client.
        /// </summary>
        private void RunCelestialPrismMultiblockCheck()
        {
            bool currentStructureComplete = IsCelestialPrismMultiblockComplete();
            if (currentStructureComplete != MultiblockStructureComplete)
            {
                MultiblockStructureComplete = currentStructureComplete;
                this.MarkDirty(true);
            }
        }


        #region RENDERER and MESH Handler
        /// <summary>
        /// Returning false means this entity adds no mesh of its own, so the block keeps its normal
        /// mesh and the registered renderer draws the model.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            return false;
        }
        #endregion

        // We registered this pretty often .. pretty intialy rough at the beginning 
        // and barely got adjusted thereafter so there is probably better ways to do this. 
        private void OnGameTickGenerateEssence(float dt)
        {
            // used to remove essence after generators created it
            this.lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            // For client side things which need syncing here
            if (Api.World.Side == EnumAppSide.Client)
            {
                // Runs on both sides. The upgrade checks return early on the client, so there the
                // synced cap and rune values drive the light rule below.
                this.HandleSoundClient(dt);
            }

            // Run the upgrade checks (Uses a lot of processing but only the server does the checking now)
            RunNexusUpgradeCheckRunes(Api.World, Pos);
            // The multiblock check that follows has no side test, so it is recomputed on the
            // client as well.
            RunNexusUpgradeCheckCap(Api.World, Pos);
            this.RunCelestialPrismMultiblockCheck();

            // Decides if it makes essence based on light level or not
            if (this.CurrentUpgradeCap >= 4)
            {
                // For the moonstone tier the generating flag is true at sunlight 15 or below. The
                // rule is reversed for every lower tier.
                if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) > 15)
                {
                    if (this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = false;
                    }
                }
                else
                {
                    if (!this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = true;
                    }
                }
            }
            else
            {
                // Below tier 4 the flag is true only at sunlight 18 or above. These thresholds
                // match the generation branches further down, so the info text matches actual
                // output.
                if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) < 18)
                {
                    if (this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = false;
                    }
                }
                else
                {
                    if (!this.IsGeneratingEssence)
                    {
                        this.IsGeneratingEssence = true;
                    }
                }
            }



            // An admin variant is detected by "-admin-" in the code path. It is topped up to the
            // maximum on both sides and skips all light-based generation.
            if (Block.Code.Path.Contains($"-admin-")) // Will always be this amount as an admin block
            {
                // Not to worry this shouldn't constantly be resetting this just once when the block is first set up
                if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                    this.MarkDirty(true);
                }
            }
            else
            {
                // Only server generates essence here.
                if (this.Api.World.Side.IsClient())
                {
                    return;
                }

                // Based on these Upgrades creates EssenceLacrima based on lightlevel using a timer
                if (this.CurrentUpgradeCap >= 4)
                {
                    // Generate the EssenceLacrima
                    if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) <= 15)
                    {
                        // Dark mode with the moonstone tier grants essence every 2 ticks and
                        // clamps with Math.Min, so it never overshoots the maximum.
                        oneSecAccum += 1;
                        int timeTocheck = EssenceGenerateTimeLightTimeTier4;

                        if (this.oneSecAccum >= timeTocheck)
                        {
                            this.oneSecAccum = 0;

                            if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                            {
                                this.StoredEssenceCurrent = Math.Min(this.StoredEssenceCurrent + this.EssenceGenerateAmountLightTick, this.StoredEssenceMax);
                                this.MarkDirty(true);
                            }
                        }
                    }
                }
                else
                {
                    // Generate the EssenceLacrima
                    if (Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) >= 18)
                    {
                        // Light mode uses the highest tier present. With no tier it waits 15
                        // ticks; tiers 1, 2 and 3 wait 10, 5 and 3 ticks. For example, at tier 3
                        // the counter hits 3 on the third bright second, resets to 0, and adds one
                        // essence.
                        oneSecAccum += 1;
                        int timeTocheck = EssenceGenerateTimeLightTimeNoTier;

                        if (this.CurrentUpgradeCap >= 3)
                        {
                            timeTocheck = EssenceGenerateTimeLightTimeTier3;
                        }
                        else if (this.CurrentUpgradeCap >= 2)
                        {
                            timeTocheck = EssenceGenerateTimeLightTimeTier2;
                        }
                        else if (this.CurrentUpgradeCap >= 1)
                        {
                            timeTocheck = EssenceGenerateTimeLightTimeTier1;
                        }

                        if (this.oneSecAccum >= timeTocheck)
                        {
                            this.oneSecAccum = 0;

                            if (this.StoredEssenceCurrent < this.StoredEssenceMax)
                            {
                                // This addition is not clamped itself. The check after the
                                // branches brings any overshoot back down to the maximum.
                                this.StoredEssenceCurrent += this.EssenceGenerateAmountLightTick;
                                this.MarkDirty(true);
                            }
                        }
                    }
                }

                // dirty fix later because I don't know I am bad at calculations dealing with this stuff
                if (this.StoredEssenceCurrent > this.StoredEssenceMax)
                {
                    this.StoredEssenceCurrent = this.StoredEssenceMax;
                }
            }
        }

        /// <summary>
        /// Counts seconds only while the timer is running. On the 11th tick after Interact the
        /// count is above 10, so the local player's highlights are cleared, the sneak toggle is
        /// reset and the timer stops.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (this.IsTimerForHighlightResetRunning)
            {
                this.TimerForHighlightReset++;
            }

            if (this.TimerForHighlightReset > 10)
            {
                if (this.Api.World.Side.IsClient())
                {
                    this.ClearCelestialPrismHighlights(this.capi.World.Player);
                    this.CanSeeMissingBlocks = false;
                }

                this.IsTimerForHighlightResetRunning = false;
                this.TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// Starts the "spin" animation at half speed when it is not already active, so repeat calls
        /// do not restart it.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            if (Block is not null && animUtil is not null)
            {
                // Just to save memory if the animation and other stuff was already started let it run
                if (Api?.World != null)
                {
                    if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                    {
                        // Start Animation of the Block
                        animUtil.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spin",
                            Code = "spin",
                            AnimationSpeed = 0.5f,
                            EaseInSpeed = 100,
                            EaseOutSpeed = 100,
                            Weight = 1,
                            BlendMode = EnumAnimationBlendMode.AddAverage,

                        });
                    }
                }
            }
        }
        // End of Animation

        // Tells stuff above it
        // Might be removed later but right now this is OP are there alternative ways to do this I do not know.
        // Handles the Gem Shit
        private void OnGameTickAccumulateRustCrystalTicks(float dt)
        {
            // The walk below covers a 5x3x5 box centred on the prism, from (-2,-1,-2) to (2,1,2),
            // and reads only elemental crystals whose path has "-rust-" and not "-unstable-".
            this.lastEntityCollideMs = Api.World.ElapsedMilliseconds;

            // Client side should not be doing this at all
            if (Api.World.Side.IsClient())
            {
                return;
            }

            // Refreshes the rune flag on the server, even though nothing in this tick reads it.
            RunNexusUpgradeCheckRunes(Api.World, Pos);

            if (this.BlockAccess is not null)
            {
                BlockPos min = this.Pos.AddCopy(-2, -1, -2);
                BlockPos max = this.Pos.AddCopy(2, 1, 2);

                this.BlockAccess.Begin();

                this.BlockAccess.WalkBlocks(min, max, delegate (Block block, int x, int y, int z)
                {

                    if (block.Id == 0)
                    {
                        return;
                    }

                    if (block is not BlockElementalCrystalRM)
                    {
                        return;
                    }

                    if (!block.Code.Path.Contains("-rust-") || block.Code.Path.Contains("-unstable-"))
                    {
                        return;
                    }

                    // Next(1, 101) yields 1 to 100, and values below 50 skip the crystal. That is
                    // 49 of 100, so each crystal advances on about 51% of these 10-second ticks.
                    int randomChance = Api.World.Rand.Next(1, 101);
                    if (randomChance < 50)
                    {
                        return;
                    }

                    if (block.Code.Path.Contains($"-small-"))
                    {
                        // When there is not enough essence for a small crystal, its conversion
                        // progress is reset to 0 instead of paused. The reset only happens when
                        // progress is above 0, which avoids needless syncs.
                        if (this.StoredEssenceCurrent < this.EssenceCostForRustCrystalTickForSmall)
                        {
                            if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, this.Pos.dimension)) is not BlockEntityElementalCrystalRM behaviorAttunedRM)
                            {
                                return;
                            }

                            if (behaviorAttunedRM.TickerForConvertingToElementalCrystalUsingLight > 0)
                            {
                                behaviorAttunedRM.TickerForConvertingToElementalCrystalUsingLight = 0;
                                behaviorAttunedRM.MarkDirty(true);
                            }

                            return;
                        }

                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, this.Pos.dimension)) is not BlockEntityElementalCrystalRM attunedTwoRM)
                        {
                            return;
                        }

                        // Essence is charged only once the crystal's ticker has reached its
                        // maximum, and the ticker is then incremented anyway. Each crystal
                        // compares against the current StoredEssenceCurrent, so later crystals in
                        // the same walk see the essence already spent.
                        if (attunedTwoRM.TickerForConvertingToElementalCrystalUsingLight >= attunedTwoRM.MaxTicksForConvertingToElementalCrystal)
                        {
                            this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForSmall;
                            this.MarkDirty(true);
                        }

                        attunedTwoRM.TickerForConvertingToElementalCrystalUsingLight++;
                        attunedTwoRM.MarkDirty(true);
                        return;
                    }

                    // Any rust crystal that is neither small nor large ends here without changes.
                    if (!block.Code.Path.Contains($"-large-"))
                    {
                        return;
                    }

                    // Large crystals follow the same rule as small ones at the higher cost. With
                    // 499 essence stored, a large crystal's progress drops to 0, while a small
                    // crystal still advances.
                    if (this.StoredEssenceCurrent < this.EssenceCostForRustCrystalTickForLarge)
                    {
                        if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, this.Pos.dimension)) is not BlockEntityElementalCrystalRM behaviorAttunedTwoRM)
                        {
                            return;
                        }

                        if (behaviorAttunedTwoRM.TickerForConvertingToElementalCrystalUsingLight > 0)
                        {
                            behaviorAttunedTwoRM.TickerForConvertingToElementalCrystalUsingLight = 0;
                            behaviorAttunedTwoRM.MarkDirty(true);
                        }

                        return;
                    }

                    if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, this.Pos.dimension)) is not BlockEntityElementalCrystalRM attuned2RM)
                    {
                        return;
                    }

                    if (attuned2RM.TickerForConvertingToElementalCrystalUsingLight >= attuned2RM.MaxTicksForConvertingToElementalCrystal)
                    {
                        this.StoredEssenceCurrent -= this.EssenceCostForRustCrystalTickForLarge;
                        this.MarkDirty(true);
                    }

                    attuned2RM.TickerForConvertingToElementalCrystalUsingLight++;
                    attuned2RM.MarkDirty(true);

                    return;
                }, false);
            }
        }

        /// <summary>
        /// Finds living players within RustSicknessRange of the block centre, horizontally and
        /// vertically. If there are none and the rune rings are incomplete, it returns there.
        /// </summary>
        private void OnTickDebuffRustSickness(float dt)
        {
            Vec3d blockCenter = this.Pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);
            Entity[] nearbyEntities = Api.World.GetEntitiesAround(
                blockCenter,
                this.RustSicknessRange,
                this.RustSicknessRange,
                (e) => e is EntityPlayer playerEntity && playerEntity.Alive
            );

            bool runes = this.RunNexusUpgradeCheckRunes(Api.World, Pos);
            if (nearbyEntities.Length == 0 && !runes)
            {
                return;
            }

            // With the rune upgrade active, the player list is rebuilt using
            // RustSicknessRangeWithRunes in place of the first result.
            if (this.CurrentUpgradeRunes)
            {
                nearbyEntities = Api.World.GetEntitiesAround(blockCenter, this.RustSicknessRangeWithRunes, this.RustSicknessRangeWithRunes, (e) => e is EntityPlayer && e.Alive);
            }

            if (nearbyEntities is null)
            {
                return;
            }

            string statusKey = ESpellNames.rustsickness.ToString();

            for (int i = 0; i < nearbyEntities.Count(); i++)
            {
                var item = nearbyEntities.GetValue(i);

                if (item is not EntityPlayer playerEntity)
                {
                    continue;
                }

                var hasActiveRustSickness = StatusEffects.IsEffectActive(playerEntity, statusKey);
                var remainingRustSicknessCooldown = StatusEffects.GetEffectRemainingMilliseconds(playerEntity, statusKey);

                // The debuff is reapplied when the effect is inactive or has 5,000 ms or less
                // left. For example, a player with 4,800 ms remaining gets it again, but one with
                // 6,000 ms does not.
                if (!hasActiveRustSickness || !(remainingRustSicknessCooldown > 5000))
                {
                    RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, playerEntity);
                }
            }
        }

        /// <summary>
        /// Runs once a second on the server and moves up to LacrimaTransferAmount essence between
        /// the machine and the item in the lacrima slot. Which way it moves depends on
        /// IsInLacrimaStorageMode.
        /// </summary>
        private void OnTickLacrimaTransfer(float dt)
        {
            if (this.inventory[SlotLacrima].Empty)
            {
                return;
            }

            ItemStack lacrimaStack = this.inventory[SlotLacrima].Itemstack;

            // Initialize storage if not existing
            if (!lacrimaStack.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
            {
                // An item without the stored-essence attribute is first given the attribute with a
                // value of 0, and the tick ends there. Transfers start on the following second.
                lacrimaStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                this.inventory[SlotLacrima].MarkDirty();
                return;
            }

            // Mode 1: Machine gives  Lacrima → machine essence decreases
            if (this.IsInLacrimaStorageMode)
            {
                // The amount is limited by the per-tick cap, the item's free space under the
                // configured maximum, and the machine's essence. For example, with 60 essence
                // stored and 500 free space in the item, 60 moves and the machine drops to 0.
                int currentLacrima = lacrimaStack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int lacrimaAvailable = DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE - currentLacrima;

                int actualTransfer = Math.Min(this.LacrimaTransferAmount, lacrimaAvailable);
                actualTransfer = Math.Min(actualTransfer, this.StoredEssenceCurrent);

                if (actualTransfer > 0)
                {
                    lacrimaStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentLacrima + actualTransfer);
                    StoredEssenceCurrent -= actualTransfer;

                    this.inventory[SlotLacrima].MarkDirty();
                    this.MarkDirty(true);
                }
            }

            // Mode 2: Lacrima Gives → machine essence increases
            if (!this.IsInLacrimaStorageMode)
            {
                // The amount is limited by the cap, the machine's free space and the item's
                // content. For example, with 30 free space in the machine and 250 in the item, 30
                // moves and the item keeps 220.
                int currentLacrima = lacrimaStack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                int spaceInMachine = this.StoredEssenceMax - this.StoredEssenceCurrent;

                int actualTransfer = Math.Min(this.LacrimaTransferAmount, spaceInMachine);
                actualTransfer = Math.Min(actualTransfer, currentLacrima);

                if (actualTransfer > 0)
                {
                    lacrimaStack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", currentLacrima - actualTransfer);
                    StoredEssenceCurrent += actualTransfer;

                    this.inventory[SlotLacrima].MarkDirty();
                    this.MarkDirty(true);
                }
            }
        }


        // custom code to upgrade the nexus when specific blocks are around it

        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            // No upgrading nor being upgraded on client
            if (world.Api.Side != EnumAppSide.Server)
            {
                // Clients and a null position get the last synced flag back without scanning.
                return this.CurrentUpgradeRunes;
            }
            else if (pos == null)
            {
                return this.CurrentUpgradeRunes;
            }

            // Checks from x - 1 z - 1 to x + 1 and z + 1 from the nexus block position
            // Make sure to account for height too

            // for low level runes 8 trade runes
            int countrunes1 = 0;
            // The 3x3 area at the prism's own height includes the prism's position, so at most
            // eight rune spots surround it there. The layer below has nine possible spots.
            BlockPos upgradeTradeRunes1_min = pos.AddCopy(-1, 0, -1);
            BlockPos upgradeTradeRunes1_max = pos.AddCopy(1, 0, 1);

            // for high level runes 
            int countrunes2 = 0;
            BlockPos upgradeTradeRunes2_min = pos.AddCopy(-1, -1, -1);
            BlockPos upgradeTradeRunes2_max = pos.AddCopy(1, -1, 1);


            // for low level runes
            countrunes1 = 0;

            // The walks go through the base class's BlockAccess, and Begin is called before each
            // one.
            this.BlockAccess.Begin();


            this.BlockAccess.WalkBlocks(upgradeTradeRunes1_min, upgradeTradeRunes1_max, delegate (Block block, int x, int y, int z)
            {

                if (block.Id == 0)
                {
                    return;
                }

                if (block is BlockMagicRuneRM)
                {
                    countrunes1++;
                }

            }, false);


            // for high level runes
            countrunes2 = 0;

            this.BlockAccess.Begin();

            this.BlockAccess.WalkBlocks(upgradeTradeRunes2_min, upgradeTradeRunes2_max, delegate (Block block, int x, int y, int z)
            {

                if (block.Id == 0)
                {
                    return;
                }

                if (block is BlockMagicRuneRM)
                {
                    countrunes2++;
                }

            }, false);


            // Either layer on its own qualifies at eight or more runes. The flag is written and
            // marked dirty only when its value changes, which avoids a sync every second.
            if (countrunes1 >= 8)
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

            return this.CurrentUpgradeRunes;
        }

        /// <summary>
        /// Checks the four diagonal corners one level up, testing moonstone first, then
        /// mastercraft, advanced and basic. It returns the tier found, from 0 to 4, but stores that
        /// tier only when the stored cap is 0, and resets the stored cap to 0 when no full set
        /// matches.
        /// </summary>
        protected int RunNexusUpgradeCheckCap(IWorldAccessor world, BlockPos pos)
        {
            // No checking nor generating on client
            int checkCap = 0;

            if (world.Api.Side != EnumAppSide.Server)
            {
                return checkCap;
            }
            else if (pos == null)
            {
                return checkCap;
            }

            // Get the surroundings of the block with upgrades
            BlockPos surroundingUpgradesMin = pos.AddCopy(-2, 1, -2);
            BlockPos surroundingUpgradesMax = pos.AddCopy(2, 1, 2);
            BlockPos upgradePositionOne = pos.AddCopy(-2, 1, 2);
            BlockPos upgradePositionTwo = pos.AddCopy(2, 1, -2);


            int countBasic = 0;
            int countAdvanced = 0;
            int countMastercraft = 0;
            int countMoonstone = 0;


            // A tier matches only when all four code paths contain the tier word. The matching
            // blocks must then be BlockMoonstoneRM, or BlockRunestoneRM for the other tiers, to be
            // counted.
            if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)).Code.Path.Contains("moonstone") &&
                world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)).Code.Path.Contains("moonstone") &&
                world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)).Code.Path.Contains("moonstone") &&
                world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)).Code.Path.Contains("moonstone")
                )
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)) is BlockMoonstoneRM)
                {
                    countMoonstone++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)) is BlockMoonstoneRM)
                {
                    countMoonstone++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)) is BlockMoonstoneRM)
                {
                    countMoonstone++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)) is BlockMoonstoneRM)
                {
                    countMoonstone++;
                }

                if (countMoonstone >= 4)
                {
                    checkCap = 4;

                    // Because the cap is only written from 0, changing directly from one complete
                    // set to another keeps the old stored cap until an incomplete check resets it.
                    // The return value still reports the new tier.
                    if (this.CurrentUpgradeCap == 0)
                    {
                        this.CurrentUpgradeCap = checkCap;
                        // These writes call MarkDirty without the redraw flag, unlike the rune and
                        // generation paths.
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
            else if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
            world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
            )
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countMastercraft++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countMastercraft++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countMastercraft++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countMastercraft++;
                }

                if (countMastercraft >= 4)
                {
                    checkCap = 3;

                    if (this.CurrentUpgradeCap == 0)
                    {
                        this.CurrentUpgradeCap = checkCap;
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
            else if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
            world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)).Code.Path.Contains("advanced")
            )
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countAdvanced++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countAdvanced++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countAdvanced++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countAdvanced++;
                }

                if (countAdvanced >= 4)
                {
                    checkCap = 2;

                    if (this.CurrentUpgradeCap == 0)
                    {
                        this.CurrentUpgradeCap = checkCap;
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
            else if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)).Code.Path.Contains("basic") &&
            world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)).Code.Path.Contains("basic") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)).Code.Path.Contains("basic") &&
            world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)).Code.Path.Contains("basic")
            )
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMin.X, surroundingUpgradesMin.Y, surroundingUpgradesMin.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countBasic++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(surroundingUpgradesMax.X, surroundingUpgradesMax.Y, surroundingUpgradesMax.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countBasic++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionOne.X, upgradePositionOne.Y, upgradePositionOne.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countBasic++;
                }

                if (world.BlockAccessor.GetBlock(new BlockPos(upgradePositionTwo.X, upgradePositionTwo.Y, upgradePositionTwo.Z, Pos.dimension)) is BlockRunestoneRM)
                {
                    countBasic++;
                }

                if (countBasic >= 4)
                {
                    checkCap = 1;

                    if (this.CurrentUpgradeCap == 0)
                    {
                        this.CurrentUpgradeCap = checkCap;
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
                if (this.CurrentUpgradeCap > 0)
                {
                    this.CurrentUpgradeCap = 0;
                    this.MarkDirty();
                }
            }

            return checkCap;
        }

        public bool IsCurrentlyGeneratingEssence()
        {
            return true;
        }

        /// <summary>
        /// Returns the stone tier plus 1 when the rune upgrade is active. For example, an advanced
        /// ring (2) with runes gives 3, and a moonstone ring with runes gives 5.
        /// </summary>
        public int EssenceGenerationModifier()
        {
            int result = 0;

            if (this.CurrentUpgradeRunes)
            {
                result += 1;
            }

            return this.CurrentUpgradeCap + result;
        }


        // For Early Access because server sends no messages just error codes
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            // The message is sent only from the client side, as a packet carrying the message key.
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }


        #region Dispose
        /// <summary>
        /// Safe to call more than once. It returns when no renderer exists and clears the field
        /// after disposing it, and it unregisters only when a client API is available.
        /// </summary>
        private void DisposeRenderer()
        {
            if (this.renderer == null)
            {
                return;
            }

            // Fail safe to make sure event deregistration only happens on client
            ICoreClientAPI capi = this.Api as ICoreClientAPI;
            if (capi is not null)
            {
                capi.Event.UnregisterRenderer(this.renderer, EnumRenderStage.AfterBlit);
            }

            this.renderer.Dispose();
            this.renderer = null;
        }


        /// <summary>
        /// Closes the dialog before disposing it, then clears the field so the next right-click
        /// creates a new one.
        /// </summary>
        private void DisposeDialog()
        {
            if (clientDialog is not null)
            {
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }
        }
        #endregion
    }
}
