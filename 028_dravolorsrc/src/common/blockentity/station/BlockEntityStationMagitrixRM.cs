/*
 * Keeps track of a fixed 5x5 structure built around this station: four runestones, twenty magic
 * frames and eight elemental crystals. A once-per-second tick runs on both sides. The server-side
 * pass decides whether the structure is complete, places a linked block one above the station when
 * it becomes complete and clears that spot when it stops being complete; the other passes
 * recompute the runestone tier cap and the per-part flags. Completeness and the two tiers are
 * saved through tree attributes. On the client, a right-click highlights the closest matching
 * JSON-defined structure, and two timers clear that highlight. Two public methods remove crystals
 * at random after use and roll random penalties against a player.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.common.blockentity.station
{
	/// <summary>
	/// Block entity for the station. It builds on the generic station base, which supplies the
	/// block accessor, the highlight fields and the client API used below. The Has* flags and the
	/// tier values are shared state that several tick methods overwrite one after another, so the
	/// last writer in a tick decides what the tooltip shows.
	/// </summary>
	public class BlockEntityStationMagitrixRM : BlockEntityStationGenericRM
    {
		/// <summary>
		/// Fixed type name exposed as a static string.
		/// </summary>
		public static string NAME { get; } = "BlockEntityStationMagitrixRM";

        //Clientside (Data Handling) & Serverside
        protected ModSystemRifts RiftSys;

        /// <summary>
        /// Looks up the animatable behaviour on each access. It yields null when the block has no
        /// such behaviour, which is why every caller uses null-conditional access or checks for
        /// null.
        /// </summary>
        private BlockEntityAnimationUtil animUtil
        {
            get { return GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
        }

        /////////////
        /// Public
        /////////////

        public override InventoryBase Inventory => inventory;
        /// <summary>
        /// Inventory class name passed to the engine for this block's contents.
        /// </summary>
        public override string InventoryClassName => "BlockPrismOfDuplicationContents";
        /// <summary>
        /// Looks up the dialog title as a language key each time it is read, so it follows the
        /// client's current language.
        /// </summary>
        public virtual string DialogTitle { get { return Lang.Get("dravolor:block-title", Array.Empty<object>()); } }
        /// <summary>
        /// True while the server has found every part in place. It is saved in the tree attributes,
        /// so the client and reloaded worlds see the server's decision. It is also the gate for
        /// placing or clearing the linked block.
        /// </summary>
        public bool MultiblockStructureComplete { get; set; }
        public int CurrentAttachedRunestoneTier { get; set; }
        /// <summary>
        /// Runestone tier cap, from 0 to 3: 3 when all four runestones are mastercraft, 2 when all
        /// are advanced, 1 when all are basic, and 0 otherwise.
        /// </summary>
        public int RunestoneTierCaps { get; set; }
        /// <summary>
        /// Crystal tier. The server pass sets it to 1 if any crystal is small, to 3 if none is
        /// small but one is large, and to 0 if a crystal is missing.
        /// </summary>
        public int ElementalCrystalTier { get; set; }
        /// <summary>
        /// The three Has* flags are not saved. The tick methods recompute them every second on each
        /// side, and on the client they are the only source for the tooltip's status lines.
        /// </summary>
        public bool HasAllRunestones { get; set; }
        public bool HasAllElementalCrystals { get; set; }
        public bool HasAllFrames { get; set; }
        /// <summary>
        /// Set by Interact and counted up by the one-second highlight tick until the highlight is
        /// cleared.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }
        /// <summary>
        /// Number of one-second ticks since the last Interact. A value above 10 clears the
        /// highlight.
        /// </summary>
        public int TimerForHighlightReset { get; set; }

        //Clientside Data
        private List<MultiblockStructure> msPossibleList = new List<MultiblockStructure>();

        /// <summary>
        /// Slot IDs
        /// </summary>
        /// 
        public int SlotInput = 0;
        /// <summary>
        /// Slot indexes. Both refer to the first two of the eight slots created in the constructor.
        /// </summary>
        public int SlotOutput = 1;

		
        /////////////
        /// Methods
        /////////////
        public BlockEntityStationMagitrixRM()
        {
            // Must be set before the inventory below is built, because the slot count passed to
            // InventoryGeneric is read from it.
            MaxSlots = 8; 

            //This seems to be important for changing what kinda of slot is shared in the gui. 
            inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self) 
            {
                // The slot factory returns an output slot for every index, so both branches give
                // the same slot type.
                if (id == 0)
                {
                    return new ItemSlotOutput(self);
                }
                else
                {
                    return new ItemSlotOutput(self);
                }
            });

            // The highlight timer starts stopped, so the one-second highlight tick does nothing
            // until a right-click calls Interact.
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
            // Every slot change refreshes the block, marks the entity dirty and marks the chunk as
            // modified.
            inventory.SlotModified += OnSlotModified;
        }

        //All sides
        public override void Initialize(ICoreAPI api)
		{
            // Runs before base initialisation so the block's spoil and transition multipliers are
            // applied to the inventory first. The constructor already created the inventory, so
            // normally only the attribute step of InitInventory runs.
            InitInventory();

			// The base class sets up Api and the shared helpers that the rest of this method and
			// the ticks read.
			base.Initialize(api);
            inventory.Pos = Pos;
            // The inventory ID is built from the block position, for example "Block-10/64/-3". Pos
            // must therefore be assigned just before this call.
            inventory.LateInitialize("Block-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
			// Registered on both sides. On the server this tick decides completeness; on the
			// client it refreshes the tier cap and part flags used by the tooltip.
			RegisterGameTickListener(new Action<float>(OnGameTick1000), 1000);

            // The rift system is needed later by SpawnRiftAtLocation. The true argument asks the
            // mod loader for it by exact type.
            RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(true);

            // The flags start false on load, because they are never restored from saved data.
            HasAllRunestones = false;
            HasAllElementalCrystals= false;
            HasAllFrames = false;

            // Client-only animation setup: the animator takes the block shape's Y rotation so the
            // animation faces the same way as the placed block.
            if (api.World.Side == EnumAppSide.Client)
            {
                float yaw = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("magitrix", null, null, new Vec3f(0f, yaw, 0f));
                // A 50 ms client tick starts or stops the ready animation depending on the block's
                // code.
                RegisterGameTickListener(new Action<float>(OnClientGameTick), 50);
            }

            //Client Side
            if (api.World.Side == EnumAppSide.Client)
            {
                //Client Side Multi Block Checks
                RegisterGameTickListener(new Action<float>(OnGameTickMultiblockStructure), 500);
                // Client-only ticks: one clears highlights once the structure is complete (every
                // 500 ms), the other runs the highlight timeout (every second).
                RegisterGameTickListener(new Action<float>(OnGameTickHighlights), 1000);
            }

            // Loads the structure patterns used by Interact for highlighting. The code does not
            // filter by side, so the list is built on both sides.
            if (Block.Attributes != null)
            {
                foreach (JsonObject o in Block.Attributes["multiblockStructures"].AsArray())
                {
                    MultiblockStructure ms = o.AsObject<MultiblockStructure>(null);
                    // Each pattern is prepared with a Y rotation of 0, so it is matched unrotated
                    // around Pos.
                    ms.InitForUse(0);
                    msPossibleList.Add(ms);
                }
            }

            // Gives the server a correct state right after load instead of waiting for the first
            // one-second tick. On the client this call returns at once.
            RunChecksForCompleteMultiblockStructure(api.World, Pos);
        }

        /// <summary>
        /// Builds the hover text. The player must carry the magic-unlocked watched attribute set to
        /// true, otherwise only a single "beyond comprehension" line is shown.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {            
            // A missing attribute and a false one are treated the same, so new players see the
            // locked text.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")) 
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {
                // Base info comes first, then a separator, the saved spell tier cap, and another
                // separator.
                base.GetBlockInfo(forPlayer, dsc);

                dsc.AppendLine("================================");
                // RunestoneTierCaps is passed as the language argument, so an incomplete ring
                // shows 0.
                dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-maxspelltier", RunestoneTierCaps));
                dsc.AppendLine("================================");

                // The right-click hint appears only on the client while the server has not marked
                // the structure complete.
                if (Api.World.Side == EnumAppSide.Client)
                {
                    if (!MultiblockStructureComplete)
                    {
                        IPlayer prefplayer = capi.World.Player;
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-rightclicktoshowblockplacement"));
                        dsc.AppendLine("================================");
                    }
                }
                // When all three client-side flags are true, one summary line replaces the three
                // separate status lines. Otherwise each part gets its own complete or incomplete
                // line.
                if (HasAllFrames && HasAllRunestones && HasAllElementalCrystals)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-allcomplete"));
                }
                else
                {
                    if (HasAllFrames)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-framecomplete"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-frameincomplete")); 
                    }

                    if (HasAllRunestones)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-runestonecomplete"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-runestoneincomplete"));
                    }

                    if (HasAllElementalCrystals)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-elementalcrystalcomplete"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-elementalcrystalincomplete"));
                    }
                }
            }
        }

        /// <summary>
        /// Restores the values the server saved. The key strings must match ToTreeAttributes
        /// exactly, otherwise the client reads defaults (false and 0).
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // Missing keys read as false and 0, so an older save starts incomplete with no tier.
            MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm");
            RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm");
            ElementalCrystalTier = tree.GetInt("blockentity-oculusanchor-elementalcrystaltier-caps_rm");
        }

        /// <summary>
        /// Writes the completeness flag and both tiers so that MarkDirty(true) after a state change
        /// sends them to clients.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);
            tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);
            tree.SetInt("blockentity-oculusanchor-elementalcrystaltier-caps_rm", ElementalCrystalTier);
        }



        /// <summary>
        /// Sets up inventory options from the block's JSON attributes. The null branch creates an
        /// inventory and hooks the open, close and slot events only when none exists yet.
        /// </summary>
        private void InitInventory()
        {
            if (inventory == null)
            {
                inventory = new InventoryGeneric(MaxSlots, null, null, null);
                inventory.OnInventoryClosed += OnInventoryClosed;
                inventory.OnInventoryOpened += OnInvOpened;
                inventory.SlotModified += OnSlotModified;
            }

            // Needs both Block and its Attributes. Without them the inventory keeps its default
            // spoil and transition rates.
            if (Block != null && Block.Attributes != null)
            {
                if (Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                {
                    // Maps food categories to spoil-speed multipliers taken from the
                    // "spoilSpeedMulByFoodCat" attribute.
                    inventory.PerishableFactorByFoodCategory = Block.Attributes["spoilSpeedMulByFoodCat"].AsObject<Dictionary<EnumFoodCategory, float>>(null);
                }
                // Maps transition types (such as drying or ripening) to speed multipliers taken
                // from "transitionSpeedMul".
                if (Block.Attributes["transitionSpeedMul"].Exists)
                {
                    inventory.TransitionableSpeedMulByType = Block.Attributes["transitionSpeedMul"].AsObject<Dictionary<EnumTransitionType, float>>(null);
                }
            }
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Disposes the open dialog and drops the reference, so the next open builds a new one.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
        }

        /// <summary>
        /// Rereads the block at Pos so later checks of Block's code see the current variant.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            // Asks for a client redraw only when running on the server, where the change must be
            // sent out.
            MarkDirty(Api.Side == EnumAppSide.Server);

            // Marks the chunk modified so the change is saved. If the chunk is not loaded the
            // null-conditional call skips this.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Fixed stack limit of 64, whatever the item.
        /// </summary>
        public int getInventoryStackLimit()
        {
            return 64;
        }

        //All
        //If no multiblock then toggle showing the missing blocks
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Locked players get a message and nothing else. The message helper only sends on the
            // client side, so on the server this branch stays silent.
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            else
            {
                // Highlighting is client-only and only while the structure is incomplete. Once the
                // server has marked it complete, a right-click does nothing here.
                if (Api.World.Side == EnumAppSide.Client)
                {
                    //Toggle Showing Shape of Post, can be cleared by clicking on center but also can times out
                    if (!MultiblockStructureComplete)
                    {
                        // Acts as a toggle. If the missing blocks are already shown, the second
                        // click clears the highlight and hides them. Otherwise Interact picks a
                        // pattern and highlights it.
                        if (CanSeeMissingBlocks && msHighlighted != null)
                        {
                            MultiblockStructure curms = msHighlighted;

                            if (curms != null)
                            {
                                curms.ClearHighlights(Api.World, byPlayer);
                                msHighlighted = null;
                            }
                            CanSeeMissingBlocks = false;
                        }
                        else
                        {
                            // Interact's return value is ignored here. It also restarts the
                            // highlight timeout, so a shown highlight clears itself after about 11
                            // seconds.
                            Interact(byPlayer, true);
                            CanSeeMissingBlocks = true;
                        }               
                    }
                }

                // Always returns false, on both sides and in every branch.
                return false;
            }
        }

        public override void OnBlockRemoved()
		{
			base.OnBlockRemoved();
		}


        //Dump Inventory On Break
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Drops every slot's contents at the block's corner coordinates before the base
            // removes the entity.
            inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z));

            // The base call receives null instead of byPlayer.
            base.OnBlockBroken(null);
        }



        //Used when Client Side Checks
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            // Restarts the highlight timeout, so the highlight set below lasts about 11 one-second
            // ticks.
            IsTimerForHighlightResetRunning = true;
            TimerForHighlightReset = 0;

            // Two parallel arrays indexed by pattern: the number of positions still incomplete,
            // and how many times the mismatch callback fired for that pattern.
            int[] missingByMS = new int[msPossibleList.Count];
            int[] permutationOfMsAttempt = new int[msPossibleList.Count];

            int targetMSindex = 0;
            BlockPos target = Pos;

            // With an empty pattern list both arrays have length 0, and the read of index 0
            // further down throws. At least one structure must therefore be configured in the
            // block's attributes.
            for (int msindex = 0; msindex < msPossibleList.Count; msindex++)
            {
                int wrongCount = 0;
                // The callback runs once for each mismatch the pattern reports. The count is shown
                // in the error text as the number of wrong blocks.
                int positionInCompleteCount = msPossibleList[msindex].InCompleteBlockCount(Api.World, Pos, (haveBlock, wantLoc) => wrongCount++);

                missingByMS[msindex] = positionInCompleteCount;
                permutationOfMsAttempt[msindex] = wrongCount;
            }

            // Picks the pattern with the fewest incomplete positions. Because the test is strict,
            // ties keep the earlier index. For example, counts [3, 1, 1] choose index 1.
            int bestIncompleteCount = int.MaxValue;
            for (int i = 0; i < msPossibleList.Count; i++)
            {
                if (missingByMS[i] < bestIncompleteCount)
                {
                    bestIncompleteCount = missingByMS[i];
                    targetMSindex = i;
                }
            }

            // The chosen pattern is stored for highlighting only when it still has incomplete
            // positions. A finished pattern leaves msHighlighted as it was.
            if (missingByMS[targetMSindex] > 0)
            {
                msHighlighted = msPossibleList[targetMSindex];
            }

            if (missingByMS[targetMSindex] > 0)
            {
                // The in-game error appears only when some placed blocks are wrong, not when
                // positions are merely empty.
                if (permutationOfMsAttempt[targetMSindex] > 0)
                {
                    capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-magicstationmatrix-incomplete", permutationOfMsAttempt[targetMSindex]));
                }
                // Draws the missing parts for this player, anchored at the station position.
                if (Api.Side == EnumAppSide.Client)
                {
                    msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, target);
                }
                return false;
            }

            // When the best pattern is complete, the result depends on the hand: true if the
            // active hotbar slot is empty, false otherwise.
            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (hotbarSlot.Empty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Renames the block-code keys of a structure's block counts. Each key that matches the
        /// search wildcard is rewritten to the replacement, and its count is kept.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            // The renames are collected first and applied afterwards, because changing
            // BlockNumbers while enumerating it would throw.
            Dictionary<AssetLocation, AssetLocation> keys = new Dictionary<AssetLocation, AssetLocation>();

            foreach (var blockCodeAndNumber in ms.BlockNumbers)
            {
                // A null result means the key did not match the search pattern, so that entry is
                // left alone.
                var newKey = WildcardUtil.WildCardReplace(blockCodeAndNumber.Key, search, replace);
                if (newKey != null)
                    keys.Add(blockCodeAndNumber.Key, newKey);
            }

            // If two old keys map to the same new key, the later rename overwrites the earlier
            // count instead of adding to it.
            foreach (var val in keys)
                ChangeKeyInDict(ms.BlockNumbers, val.Key, val.Value);
        }

        /// <summary>
        /// Moves a value from one key to another. Returns false and changes nothing if the old key
        /// is absent; if the new key already exists, its value is overwritten.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            // Remove with an out parameter takes the value and deletes the old key in a single
            // lookup.
            if (!dict.Remove(oldKey, out TValue val)) return false;

            dict[newKey] = val;
            return true;
        }

        /// <summary>
        /// In this engine, returning true from OnTesselation means the entity supplied the mesh, so
        /// the default block mesh is skipped.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // For codes containing "-on" the default block mesh is skipped; every other code draws
            // it normally.
            if (Block.Code.Path.Contains("-on"))
            {
                return true;
            }
            return false;
        }

        //Show Animation Client Side Ticks
        private void OnClientGameTick(float dt)
        {
            // A block whose code lacks "-off" plays the looping "spellready" animation, started
            // once at half speed with additive blending. A code containing "-off" stops it.
            if (Block != null && animUtil != null && !Block.Code.Path.Contains("-off"))
            {
                if (Api?.World != null)
                {
                   // Checking the active animation codes keeps the 50 ms tick from restarting an
                   // animation that is already running.
                   if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spellready"))
                    {
                        animUtil.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spellready",
                            Code = "spellready",
                            AnimationSpeed = 0.5f,
                            EaseInSpeed = 10f,
                            EaseOutSpeed = 10f,
                            Weight = 1.0f,
                            BlendMode = EnumAnimationBlendMode.AddAverage
                        });
                    }
                }
            }
            else if (Block != null && animUtil != null && Block.Code.Path.Contains("-off"))
            {
                // Stops only if the animation is running, so repeated ticks on an "-off" block do
                // nothing.
                if (animUtil.activeAnimationsByAnimCode.ContainsKey("spellready"))
                {
                    animUtil.StopAnimation("spellready");
                }
            }
        }

        /// <summary>
        /// Clears highlights if a multiblock structure is spotted
        /// </summary>
        /// <param name="dt"></param>
        private void OnGameTickMultiblockStructure(float dt)
        {
            // Removes any leftover highlight as soon as the saved completeness flag says the
            // structure is done. It runs every 500 ms, so the highlight vanishes within half a
            // second of completion.
            if (MultiblockStructureComplete)
            {
                if (Api.World.Side == EnumAppSide.Client)
                {
                    IPlayer prefplayer = capi.World.Player;
                    // A local copy of the highlighted pattern is cleared, then the field is
                    // nulled, so later ticks find nothing to clear.
                    MultiblockStructure curms = msHighlighted;
                    if (curms != null)
                    {
                        curms.ClearHighlights(Api.World, prefplayer);
                        msHighlighted = null;
                    }
                }
            }
        }

        /// <summary>
        /// Client side method to clear highlight from player after a timeout
        /// </summary>
        /// <param name="dt"></param>
        private void OnGameTickHighlights(float dt)
        {
            // Counts once per second while the timer runs. Interact resets the count to 0, and on
            // the 11th tick, when the count reaches 11, the highlight is cleared and the timer
            // stops.
            if (IsTimerForHighlightResetRunning)
            {
                TimerForHighlightReset++;
            }
            // This test runs even when the timer is stopped, but the count then stays at 0, so it
            // never passes.
            if (TimerForHighlightReset > 10)
            {
                if (Api.World.Side == EnumAppSide.Client)
                {
                    IPlayer prefplayer = capi.World.Player;
                    MultiblockStructure curms = msHighlighted;
                    if (curms != null)
                    {
                        curms.ClearHighlights(Api.World, prefplayer);
                        msHighlighted = null;
                    }
                }

                // Stops and resets the timer so the next Interact starts a fresh countdown of
                // about 11 seconds.
                IsTimerForHighlightResetRunning = false;
                TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// Runs on both sides , server updates the multiblock status, elemental crystal tier
        /// </summary>
        /// <param name="dt"></param>
        private void OnGameTick1000(float dt)
        {
            // Order matters. The server pass sets completeness from fresh flags and may place or
            // clear the linked block. Then the tier cap is computed on both sides. Then the three
            // part checks recompute the flags on both sides, which is how the client gets them for
            // the tooltip.
            RunChecksForCompleteMultiblockStructure(Api.World, Pos);
            // Runs on both sides. The client therefore computes its own cap between saves, and the
            // server's saved value arrives with the next sync.
            RunRunestoneCapUpdate(Api.World, Pos);
            // On the server these three checks repeat the flags the first pass just set, using the
            // same positions and rules.
            CheckIfRunestonesAreComplete(Api.World, Pos);
            CheckIfFramesAreComplete(Api.World, Pos);
            CheckIfElementalCrystalsAreComplete(Api.World, Pos);
        }

        //Client Side Handling of Ambient Sound
        protected override void HandleSoundClient(float dt)
        {

        }

        /// <summary>
        /// Sends the message as a packet only when called on the client. On the server this call
        /// does nothing.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side == EnumAppSide.Client)
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }
        /// <summary>
        /// Runs checks for magiframes and sets state to true if you have the correct count and they are in correct places
        /// </summary>
        protected void RunChecksForCompleteMultiblockStructure(IWorldAccessor world, BlockPos pos)
        {
            // Only the server decides completeness and places blocks. The client gets the outcome
            // through the saved tree attributes.
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)
                {
                    // Every flag starts false each pass, so one missing part is enough to fail,
                    // even though the frame test below has no else branch.
                    HasAllRunestones = false;
                    HasAllElementalCrystals = false;
                    HasAllFrames = false;

                    /////////////////
                    /// 5x5 Base     
                    /// |*| |F| |*| |*|
                    /// |F| |F| |F| |*|
                    /// | | | | | | |*|
                    /// |F| |F| |F| |*| 
                    /// |*| |F| |*| |*| 
                    /////////////////

                    var runeposright = pos.AddCopy(2, 0, 0);
                    // The four runestones sit two blocks out from the station along each
                    // horizontal axis, on the station's own layer.
                    var runeposleft = pos.AddCopy(-2, 0, 0);
                    var runepostop = pos.AddCopy(0, 0, 2);
                    var runepostbottom = pos.AddCopy(0, 0, -2);

                    // Frame positions on the station's layer: the four direct neighbours, the four
                    // diagonals, and the eight edge cells at one offset of 2 and one of 1. One
                    // more frame sits on each corner one layer up, which makes twenty in total.
                    var frameposcenterleft = pos.AddCopy(-1, 0, 0);
                    var frameposcenterright = pos.AddCopy(1, 0, 0);
                    var frameposcentertop = pos.AddCopy(0, 0, -1);
                    var frameposcenterbottom = pos.AddCopy(0, 0, 1);

                    var framepositiveall = pos.AddCopy(1, 0, 1);
                    var framepositivez = pos.AddCopy(1, 0, -1);
                    var framepositivex = pos.AddCopy(-1, 0, 1);
                    var framenegativeall = pos.AddCopy(-1, 0, -1);

                    var frameposleftminus = pos.AddCopy(-2, 0, 1);
                    var frameposleftminusz = pos.AddCopy(-2, 0, -1);

                    var framepostplus = pos.AddCopy(2, 0, 1);
                    var framepostpluszminus = pos.AddCopy(2, 0, -1);

                    var framepostbotomplusx = pos.AddCopy(1, 0, -2);
                    var framepostbotomminusx = pos.AddCopy(-1, 0, -2);

                    var framepostop = pos.AddCopy(1, 0, 2);
                    var framepostopminusx = pos.AddCopy(-1, 0, 2);

                    var framecornerplusxplusz = pos.AddCopy(2, 1, 2);
                    var framecornerplusxminusz = pos.AddCopy(2, 1, -2);
                    var framecornerminusxplusz = pos.AddCopy(-2, 1, 2);
                    var framecornerminusxminusz = pos.AddCopy(-2, 1, -2);

                    /////////////////
                    /// Magic Frame Checks
                    /////////////////
                    if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)) is BlockRunestoneRM &&
                        world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)) is BlockRunestoneRM &&
                        world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)) is BlockRunestoneRM &&
                        world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)) is BlockRunestoneRM
                        )
                    {
                        // All four runestones must share one tier word in their code path.
                        // Mastercraft, advanced and basic are tried in that order, and any of them
                        // makes the flag true. Mixed tiers, such as three basic and one advanced,
                        // leave it false.
                        if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
                            )
                        {
                            HasAllRunestones = true;                            
                        }
                        else if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("advanced")
                            )
                        {
                            HasAllRunestones = true;
                        }
                        else if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                            world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("basic")
                            )
                        {
                            HasAllRunestones = true;
                        }
                        else
                        {
                            HasAllRunestones = false;
                        }
                    }
                    else
                    {
                        HasAllRunestones = false;
                    }

                    // All twenty positions must hold a magic frame block. Evaluation stops at the
                    // first mismatch.
                    if (
                      world.BlockAccessor.GetBlock(new BlockPos(frameposcenterleft.X, frameposcenterleft.Y, frameposcenterleft.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(frameposcenterright.X, frameposcenterright.Y, frameposcenterright.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(frameposcentertop.X, frameposcentertop.Y, frameposcentertop.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(frameposcenterbottom.X, frameposcenterbottom.Y, frameposcenterbottom.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(framepositiveall.X, framepositiveall.Y, framepositiveall.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framepositivez.X, framepositivez.Y, framepositivez.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framepositivex.X, framepositivex.Y, framepositivex.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framenegativeall.X, framenegativeall.Y, framenegativeall.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(frameposleftminus.X, frameposleftminus.Y, frameposleftminus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(frameposleftminusz.X, frameposleftminusz.Y, frameposleftminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(framepostplus.X, framepostplus.Y, framepostplus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framepostpluszminus.X, framepostpluszminus.Y, framepostpluszminus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(framepostbotomplusx.X, framepostbotomplusx.Y, framepostbotomplusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framepostbotomminusx.X, framepostbotomminusx.Y, framepostbotomminusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(framepostop.X, framepostop.Y, framepostop.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framepostopminusx.X, framepostopminusx.Y, framepostopminusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

                      world.BlockAccessor.GetBlock(new BlockPos(framecornerplusxplusz.X, framecornerplusxplusz.Y, framecornerplusxplusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framecornerplusxminusz.X, framecornerplusxminusz.Y, framecornerplusxminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framecornerminusxplusz.X, framecornerminusxplusz.Y, framecornerminusxplusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
                      world.BlockAccessor.GetBlock(new BlockPos(framecornerminusxminusz.X, framecornerminusxminusz.Y, framecornerminusxminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM
                      )
                    {
                        HasAllFrames = true;
                    }

                    //Check if E Crystals Are Valid
                    var elementalcrystalwest = pos.AddCopy(-2, 1, 1);
                    // The eight crystal spots are one layer up, directly above the eight edge
                    // frames. The four corner cells of that layer hold frames instead.
                    var elementalcrystaleast = pos.AddCopy(-2, 1, -1);
                    var elementalcrystaleastw = pos.AddCopy(2, 1, 1);
                    var elementalcrystalcenterw = pos.AddCopy(2, 1, -1);
                    var elementalcrystalsouth = pos.AddCopy(1, 1, -2);
                    var elementalcrystalnorth = pos.AddCopy(-1, 1, -2);

                    var elementalcrystalnortheast = pos.AddCopy(1, 1, 2);
                    var elementalcrystalnorthwest = pos.AddCopy(-1, 1, 2);

                    // Each spot accepts a neutral, light or dark elemental crystal, and the kinds
                    // may be mixed.
                    if (
                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM || 
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                       (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                        world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalDarkRM)
                       )
                    {
                        // A single small crystal caps the tier at 1. For example, seven large and
                        // one small crystal give 1; eight large crystals give 3.
                        if (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)).Code.Path.Contains("-small") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)).Code.Path.Contains("-small")
                            )
                        {
                            // This check uses "-small" and "-large" without a trailing dash,
                            // unlike the removal code, which matches "-small-" and "-large-".
                            ElementalCrystalTier = 1;
                        }
                        else if (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)).Code.Path.Contains("-large") ||
                                                world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)).Code.Path.Contains("-large")
                            )
                        {
                            // If no crystal's code contains "-small" or "-large", neither branch
                            // runs and ElementalCrystalTier keeps its previous value.
                            ElementalCrystalTier = 3;
                        }
                        HasAllElementalCrystals = true;
                    }
                    else
                    {
                        // Any missing or non-crystal spot resets the crystal tier to 0.
                        ElementalCrystalTier = 0;
                        HasAllElementalCrystals = false;
                    }

                    //Change Structure Complete Value
                    if (!MultiblockStructureComplete)
                    {
                        // The block is placed only on the change from incomplete to complete, so
                        // it is not placed again on every tick while the structure stays whole.
                        if (HasAllRunestones && HasAllFrames && HasAllElementalCrystals)
                        {
                            MultiblockStructureComplete = true;
                            
                            // The linked block goes directly above the station, replacing whatever
                            // is there.
                            BlockPos postposition = Pos.AddCopy(0, 1, 0);
                            Block block = Api.World.GetBlock(new AssetLocation("dravolor:duplicationarray-normal"));
                            // After placing, light removal is run with the new block's light
                            // value, both spots are marked dirty for redraw and entity refresh,
                            // and the station is marked dirty so clients receive the new
                            // completeness flag.
                            BlockAccess.SetBlock(block.Id, postposition);
                            BlockAccess.RemoveBlockLight(block.LightHsv, postposition);

                            BlockAccess.MarkBlockDirty(postposition);
                            BlockAccess.MarkBlockEntityDirty(postposition);
                            MarkDirty(true);
                        }
                    }
                    else
                    {
                        // On the change back to incomplete, the spot above the station is set to
                        // block id 0, whatever it currently holds. This happens once per change.
                        if (!(HasAllRunestones && HasAllFrames && HasAllElementalCrystals))
                        {
                            MultiblockStructureComplete = false;

                            BlockPos postposition = Pos.AddCopy(0, 1, 0);
                            Block block = Api.World.GetBlock(new AssetLocation("dravolor:duplicationarray-normal"));
                            // The linked block is still looked up here for its light value, so the
                            // light it added can be removed.
                            BlockAccess.SetBlock(0, postposition);
                            BlockAccess.RemoveBlockLight(block.LightHsv, postposition);

                            BlockAccess.MarkBlockDirty(postposition);
                            BlockAccess.MarkBlockEntityDirty(postposition);
                            MarkDirty(true);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Check to see if runestones are complete and then count valid blocks
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        protected void CheckIfRunestonesAreComplete(IWorldAccessor world, BlockPos pos)
        {
            /////////////////
            /// 5x5 Base     
            /// |*| |F| |*| |*|
            /// |F| |F| |F| |*|
            /// | | | | | | |*|
            /// |F| |F| |F| |*| 
            /// |*| |F| |*| |*| 
            /////////////////

            var runeposright = pos.AddCopy(2, 0, 0);
            // Same runestone positions and rules as in the server pass. It runs on both sides and
            // only updates HasAllRunestones.
            var runeposleft = pos.AddCopy(-2, 0, 0);
            var runepostop = pos.AddCopy(0, 0, 2);
            var runepostbottom = pos.AddCopy(0, 0, -2); ;

            // All four positions must hold runestone blocks before their tier words are compared.
            if (
                world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)) is BlockRunestoneRM &&
                world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)) is BlockRunestoneRM &&
                world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)) is BlockRunestoneRM &&
                world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)) is BlockRunestoneRM
                )
            {
                // Any uniform tier counts, so a basic ring and a mastercraft ring both report
                // complete. The tier itself is worked out separately by RunRunestoneCapUpdate.
                if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("mastercraft")
                    )
                {
                    HasAllRunestones = true;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("advanced")
                    )
                {
                    HasAllRunestones = true;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(runeposright.X, runeposright.Y, runeposright.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposleft.X, runeposleft.Y, runeposleft.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("basic")
                    )
                {
                    HasAllRunestones = true;
                }
                else
                {
                    HasAllRunestones = false;
                }
            }
            else
            {
                HasAllRunestones = false;
            }
        }


        /// <summary>
        /// Check to see if frames are complete
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        protected void CheckIfFramesAreComplete(IWorldAccessor world, BlockPos pos)
        {
            /////////////////
            /// 5x5 Base     
            /// |*| |F| |*| |*|
            /// |F| |F| |F| |*|
            /// | | | | | | |*|
            /// |F| |F| |F| |*| 
            /// |*| |F| |*| |*| 
            /////////////////

            var frameposcenterleft = pos.AddCopy(-1, 0, 0);
            // Same twenty frame positions as in the server pass, so the client's flag agrees with
            // the server's test.
            var frameposcenterright = pos.AddCopy(1, 0, 0);
            var frameposcentertop = pos.AddCopy(0, 0, -1);
            var frameposcenterbottom = pos.AddCopy(0, 0, 1);

            var framepositiveall = pos.AddCopy(1, 0, 1);
            var framepositivez = pos.AddCopy(1, 0, -1);
            var framepositivex = pos.AddCopy(-1, 0, 1);
            var framenegativeall = pos.AddCopy(-1, 0, -1);

            var frameposleftminus = pos.AddCopy(-2, 0, 1);
            var frameposleftminusz = pos.AddCopy(-2, 0, -1);

            var framepostplus = pos.AddCopy(2, 0, 1);
            var framepostpluszminus = pos.AddCopy(2, 0, -1);

            var framepostbotomplusx = pos.AddCopy(1, 0, -2);
            var framepostbotomminusx = pos.AddCopy(-1, 0, -2);

            var framepostop = pos.AddCopy(1, 0, 2);
            var framepostopminusx = pos.AddCopy(-1, 0, 2);

            var framecornerplusxplusz = pos.AddCopy(2, 1, 2);
            var framecornerplusxminusz = pos.AddCopy(2, 1, -2);
            var framecornerminusxplusz = pos.AddCopy(-2, 1, 2);
            var framecornerminusxminusz = pos.AddCopy(-2, 1, -2);

            /////////////////
            /// Magic Frame Checks
            /////////////////
            if (
              world.BlockAccessor.GetBlock(new BlockPos(frameposcenterleft.X, frameposcenterleft.Y, frameposcenterleft.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(frameposcenterright.X, frameposcenterright.Y, frameposcenterright.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(frameposcentertop.X, frameposcentertop.Y, frameposcentertop.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(frameposcenterbottom.X, frameposcenterbottom.Y, frameposcenterbottom.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(framepositiveall.X, framepositiveall.Y, framepositiveall.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framepositivez.X, framepositivez.Y, framepositivez.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framepositivex.X, framepositivex.Y, framepositivex.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framenegativeall.X, framenegativeall.Y, framenegativeall.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(frameposleftminus.X, frameposleftminus.Y, frameposleftminus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(frameposleftminusz.X, frameposleftminusz.Y, frameposleftminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(framepostplus.X, framepostplus.Y, framepostplus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framepostpluszminus.X, framepostpluszminus.Y, framepostpluszminus.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(framepostbotomplusx.X, framepostbotomplusx.Y, framepostbotomplusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framepostbotomminusx.X, framepostbotomminusx.Y, framepostbotomminusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(framepostop.X, framepostop.Y, framepostop.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framepostopminusx.X, framepostopminusx.Y, framepostopminusx.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&

              world.BlockAccessor.GetBlock(new BlockPos(framecornerplusxplusz.X, framecornerplusxplusz.Y, framecornerplusxplusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framecornerplusxminusz.X, framecornerplusxminusz.Y, framecornerplusxminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framecornerminusxplusz.X, framecornerminusxplusz.Y, framecornerminusxplusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
              world.BlockAccessor.GetBlock(new BlockPos(framecornerminusxminusz.X, framecornerminusxminusz.Y, framecornerminusxminusz.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM
              )
            {
                // Unlike the server pass, this check sets the flag both ways, so a removed frame
                // shows as incomplete on the next tick.
                HasAllFrames = true;
            }
            else
            {
               HasAllFrames = false;
            }
        }


        /// <summary>
        /// Check to see if e crystals are complete
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        protected void CheckIfElementalCrystalsAreComplete(IWorldAccessor world, BlockPos pos)
        {
            /////////////////
            /// 5x5 Base     
            /// |*| |F| |*| |*|
            /// |F| |F| |F| |*|
            /// | | | | | | |*|
            /// |F| |F| |F| |*| 
            /// |*| |F| |*| |*| 
            /////////////////

            var elementalcrystalwest = pos.AddCopy(-2, 1, 1);
            // Same eight crystal spots as in the server pass. Only the presence flag is updated
            // here; the crystal tier is left as it is.
            var elementalcrystaleast = pos.AddCopy(-2, 1, -1);
            var elementalcrystaleastw = pos.AddCopy(2, 1, 1);
            var elementalcrystalcenterw = pos.AddCopy(2, 1, -1);
            var elementalcrystalsouth = pos.AddCopy(1, 1, -2);
            var elementalcrystalnorth = pos.AddCopy(-1, 1, -2);
            
            var elementalcrystalnortheast = pos.AddCopy(1, 1, 2);
            var elementalcrystalnorthwest = pos.AddCopy(-1, 1, 2);

            // Every spot must hold a neutral, light or dark crystal. A single empty or foreign
            // block makes the flag false.
            if (
                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalwest.X, elementalcrystalwest.Y, elementalcrystalwest.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleast.X, elementalcrystaleast.Y, elementalcrystaleast.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystaleastw.X, elementalcrystaleastw.Y, elementalcrystaleastw.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalcenterw.X, elementalcrystalcenterw.Y, elementalcrystalcenterw.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalsouth.X, elementalcrystalsouth.Y, elementalcrystalsouth.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorth.X, elementalcrystalnorth.Y, elementalcrystalnorth.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnortheast.X, elementalcrystalnortheast.Y, elementalcrystalnortheast.Z, Pos.dimension)) is BlockElementalCrystalDarkRM) &&

                   (world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalNeutralRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalLightRM ||
                    world.BlockAccessor.GetBlock(new BlockPos(elementalcrystalnorthwest.X, elementalcrystalnorthwest.Y, elementalcrystalnorthwest.Z, Pos.dimension)) is BlockElementalCrystalDarkRM)
                   )
            {
                HasAllElementalCrystals = true;
            }
            else
            {
                HasAllElementalCrystals = false;
            }
        }


        /// <summary>
        /// Run a comprehensive check on runestones if the runestone caps have changed or another runestone swap was done then update the item stack in the ring
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
        {
            ////////////////////////
            /// 
            ///   |S| | |A|
            ///   | |3|B|
            ///   |S|3|A|
            ///   | | | |
            ///   
            ////////////////////////

            var runeposfacingright = pos.AddCopy(-2, 0, -1);
            // These starting positions are off the axes and are used only when the block code's
            // last part is not a compass direction. North, south, east and west all switch to the
            // on-axis ring used by the completeness checks.
            var runeposfacingleft = pos.AddCopy(-2, 0, 1);
            var runepostop = pos.AddCopy(2, 0, -1);
            var runepostbottom = pos.AddCopy(2, 0, 1);

            // Both direction branches assign the same positions, so the facing does not change the
            // result for these four directions.
            if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
            {
                runeposfacingright = pos.AddCopy(2, 0, 0);
                runeposfacingleft = pos.AddCopy(-2, 0, 0);
                runepostop = pos.AddCopy(0, 0, 2);
                runepostbottom = pos.AddCopy(0, 0, -2);
            }

            if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
            {
                runeposfacingright = pos.AddCopy(2, 0, 0);
                runeposfacingleft = pos.AddCopy(-2, 0, 0);
                runepostop = pos.AddCopy(0, 0, 2);
                runepostbottom = pos.AddCopy(0, 0, -2);
            }




            // All four positions must hold runestones, otherwise the cap is 0.
            if (
                    world.BlockAccessor.GetBlock(new BlockPos(runeposfacingright.X, runeposfacingright.Y, runeposfacingright.Z, Pos.dimension)) is BlockRunestoneRM &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposfacingleft.X, runeposfacingleft.Y, runeposfacingleft.Z, Pos.dimension)) is BlockRunestoneRM &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)) is BlockRunestoneRM &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)) is BlockRunestoneRM
                    )
            {
                // The tier is the word shared by all four runestones: mastercraft gives 3,
                // advanced 2, basic 1. For example, four "advanced" runestones give a cap of 2,
                // while three advanced and one basic give 0.
                if (world.BlockAccessor.GetBlock(new BlockPos(runeposfacingright.X, runeposfacingright.Y, runeposfacingright.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposfacingleft.X, runeposfacingleft.Y, runeposfacingleft.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
                {
                    RunestoneTierCaps = 3;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(runeposfacingright.X, runeposfacingright.Y, runeposfacingright.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposfacingleft.X, runeposfacingleft.Y, runeposfacingleft.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("advanced"))
                {
                    RunestoneTierCaps = 2;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(runeposfacingright.X, runeposfacingright.Y, runeposfacingright.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runeposfacingleft.X, runeposfacingleft.Y, runeposfacingleft.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostop.X, runepostop.Y, runepostop.Z, Pos.dimension)).Code.Path.Contains("basic") &&
                    world.BlockAccessor.GetBlock(new BlockPos(runepostbottom.X, runepostbottom.Y, runepostbottom.Z, Pos.dimension)).Code.Path.Contains("basic"))
                {
                    RunestoneTierCaps = 1;
                }
                else
                {
                    // Runestones of mixed tiers get no cap, even though each on its own has one.
                    RunestoneTierCaps = 0;
                }
            }
            else
            {
                RunestoneTierCaps = 0;
            }
        }

        /// <summary>
        /// Randomly destroys elemental crystals around the station depending on the spell tier
        /// </summary>
        /// <param name="spelltierIn"></param>
        public void RunCompleteScrollInscription(int spelltierIn)
        {
            // The walk covers a 5x1x5 box one layer above the station, which takes in all eight
            // crystal spots and the four raised corner frames.
            var postion1 = Pos.AddCopy(-2, 1, -2);
            var postion2 = Pos.AddCopy(2, 1, 2);
            // Starts a batch on the shared block accessor before the walk changes blocks.
            BlockAccess.Begin();
            // For every crystal in the box, one roll decides its fate according to the spell tier
            // and the crystal size.
            BlockAccess.WalkBlocks(postion1, postion2, (block, x, y, z) =>
            {
                // Frames and other blocks in the box are skipped; only the three crystal kinds can
                // be removed.
                if (block is BlockElementalCrystalNeutralRM || block is BlockElementalCrystalLightRM || block is BlockElementalCrystalDarkRM)
                {
                    // Next(1, 101) gives 1 to 100 inclusive. A crystal is removed when the roll is
                    // at most the configured percentage, so a setting of 25 removes it on rolls 1
                    // to 25, a 25% chance.
                    int blockbreakrandompicker = Api.World.Rand.Next(1, 101);
                    // Only tiers 1, 2 and 3 have rules. Any other value leaves every crystal in
                    // place, and so does a crystal code with neither "-large-" nor "-small-".
                    if (spelltierIn == 3)
                    {
                        if (block.Code.Path.Contains("-large-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                // A removal sets block id 0, marks the spot dirty and takes away
                                // the crystal's light, in that order.
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                        else if (block.Code.Path.Contains("-small-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                    }
                    // Tier 2 uses its own pair of configured percentages, one for large and one
                    // for small crystals.
                    if (spelltierIn == 2)
                    {
                        if (block.Code.Path.Contains("-large-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                        else if (block.Code.Path.Contains("-small-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                    }
                    // Tier 1 uses the lowest set of configured percentages in the same way.
                    if (spelltierIn == 1)
                    {
                        if (block.Code.Path.Contains("-large-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                        else if (block.Code.Path.Contains("-small-"))
                        {
                            if (blockbreakrandompicker <= DravoLor.config.MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                            {
                                BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));

                                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
                                BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z, Pos.dimension));
                            }
                        }
                    }
                }
            }, false);
        }

        /// <summary>
        /// Rolls random penalties for a player after a tier 1 or tier 2 use. Three independent
        /// gates can each fire: a body effect, a mind effect and a world effect. Any other tier
        /// leaves every threshold at 0, and since rolls are at least 1, nothing happens.
        /// </summary>
        public void RunAttemptAtNegativeEffect(EntityPlayer playerIn, int tierIn)
        {
            // Four rolls from 1 to 100 are taken up front. The first three open the three gates;
            // the fourth is not read.
            int percentCorpseExplosion = playerIn.World.Rand.Next(1, 101);
            int percentremovehungerbar = playerIn.World.Rand.Next(1, 101);
            int percentdrifters = playerIn.World.Rand.Next(1, 101);
            int percentrifts = playerIn.World.Rand.Next(1, 101);

            // The thresholds are percentages compared with rolls of 1 to 100. Each one is reused
            // by a differently named roll further down.
            int percentOdds = 0;
            int percentcorpeseExplosionThreshold = 0;
           
            int percentremovehungerbarThreshold = 0;
            int percentdealstabilitydamageThreshold = 0;

            int percentdriftersThreshold = 0;
            int percentriftsThreshold = 0;
            int percentspawnawayThreshold = 0;
            int percentchangebiomeThreshold = 0;
            int percentpoofeffectThreshold = 0;

            // Tier 2: each gate opens with a 75% chance, and the effects inside fire at 60%,
            // except the drifter gate, which also opens at 75%.
            if (tierIn == 2)
            {
                percentOdds = 75;

                percentcorpeseExplosionThreshold = 60;
                
                percentremovehungerbarThreshold = 60;
                percentdealstabilitydamageThreshold = 60;

                percentdriftersThreshold = 75;
                percentriftsThreshold = 60;
                percentspawnawayThreshold = 75;
                percentchangebiomeThreshold = 60;
                percentpoofeffectThreshold = 60;
            }

            // Tier 1 uses lower odds: 25% to open each gate and 30% for the effects inside.
            if (tierIn == 1)
            {
                percentOdds = 25;

                percentcorpeseExplosionThreshold = 30;
                
                percentremovehungerbarThreshold = 30;
                percentdealstabilitydamageThreshold = 30;

                percentdriftersThreshold = 25;
                percentriftsThreshold = 30;
                percentspawnawayThreshold = 25;
                percentchangebiomeThreshold = 30;
                percentpoofeffectThreshold = 30;
            }

            // Body gate. Once it opens, three separate rolls decide damage, a hunger loss and a
            // stability drain. A saturation cost of 100 and the message always follow.
            if (percentCorpseExplosion <= percentOdds)
            {
                int percentcorpseexplosionrandom = playerIn.World.Rand.Next(1, 101);
                int percentremovehungerbarrandom = playerIn.World.Rand.Next(1, 101);
                int percentdealstabilitydamagerandom = playerIn.World.Rand.Next(1, 101);
                if (percentcorpseexplosionrandom <= percentcorpeseExplosionThreshold)
                {
                    // Poison damage scales with the tier: 3 at tier 1, 6 at tier 2.
                    playerIn.ReceiveDamage(new DamageSource() { Source = EnumDamageSource.Unknown, Type = EnumDamageType.Poison }, 3 * tierIn);
                }       
                if (percentremovehungerbarrandom <= percentremovehungerbarThreshold)
                {
                    // Saturation loss scales with the tier: 300 at tier 1, 600 at tier 2. It comes
                    // on top of the fixed 100 below.
                    playerIn.ReceiveSaturation(-300 * tierIn, EnumFoodCategory.Unknown, 0f);
                }
                if (percentdealstabilitydamagerandom <= percentdealstabilitydamageThreshold)
                {
                    RunDealStabilityDMG(playerIn);
                }
                // Paid whenever the body gate opens, so at tier 2 the worst case is 700
                // saturation.
                playerIn.ReceiveSaturation(-100, EnumFoodCategory.Unknown, 0f);

                RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-yourbodywithers");
            }
            // Mind gate, opened by the second up-front roll. It may drain stability (using the
            // rift threshold), always applies the rust sickness debuff with an argument of 10, and
            // always sends its message.
            if (percentremovehungerbar <= percentdriftersThreshold)
            {
                int percentdealstabilitydamagerandom = playerIn.World.Rand.Next(1, 101);
                int percentremovehungerbarrandom = playerIn.World.Rand.Next(1, 101);               
                int percentpoofeffectrandom = playerIn.World.Rand.Next(1, 101);
                // Only this one of the three rolls taken here is read.
                if (percentdealstabilitydamagerandom <= percentriftsThreshold)
                {
                    RunDealStabilityDMG(playerIn);
                }
                // Uses the string form of the enum value as the debuff name.
                RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 10, playerIn);
                RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-yourmindshatters");
            }
            // World gate, opened by the third up-front roll. It picks one spawn spot near the
            // player and then rolls separately for a rift and for drifters.
            if (percentdrifters <= percentspawnawayThreshold)
            {
                int percentspawnrandom = playerIn.World.Rand.Next(1, 101);
                int percentdriftrandom = playerIn.World.Rand.Next(1, 101);
                int percentriftrandom = playerIn.World.Rand.Next(1, 101);

                // Next(4) - 2 gives -2 to 1 on each axis. For example, rolls (0, 3, 1) give the
                // offset (-2, 1, -1).
                int portionMid = 2;
                int randomX = (playerIn.World.Rand.Next(2 * (portionMid)) - portionMid);
                int randomY = (playerIn.World.Rand.Next(2 * (portionMid)) - portionMid);
                int randomZ = (playerIn.World.Rand.Next(2 * (portionMid)) - portionMid);
                Vec3d posOfPlayer = playerIn.Pos.XYZ;
                var spawnPos = new Vec3d();
                // X and Z are centred in the block with +0.5. Y is raised by 2 plus a small
                // margin, so the spot is up to 3 blocks above the player's block.
                spawnPos.Set((int)posOfPlayer.X + randomX + 0.5, (int)posOfPlayer.Y + randomY + 0.001 + 2, (int)posOfPlayer.Z + randomZ + 0.5);
                // A rift lasts longer and grows larger with the tier: size 3 and about 60 hours at
                // tier 1, size 6 and about 120 hours at tier 2.
                if (percentspawnrandom <= percentchangebiomeThreshold)
                {
                    SpawnRiftAtLocation(spawnPos.AsBlockPos, 3 * tierIn, 60 * tierIn);
                }
                // One drifter at tier 1, two at the same spot at tier 2.
                if (percentdriftrandom <= percentpoofeffectThreshold)
                {
                    RunDrifterSpawning(playerIn, spawnPos);
                    if (tierIn > 1)
                    {
                        RunDrifterSpawning(playerIn, spawnPos);
                    }
                }
                RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-yourrealitywarps");
            }
        }

        /// <summary>
        /// Spawns a single normal drifter at the given position. The asset code has no domain, so
        /// it resolves to the base game's domain.
        /// </summary>
        private void RunDrifterSpawning(EntityPlayer playerIn, Vec3d spawnPos)
        {
            // The entity type is looked up by code on every call.
            EntityProperties entityType = playerIn.World.GetEntityType(new AssetLocation("drifter-normal"));
            DoSpawn(entityType, spawnPos, 0L);
        }

        /// <summary>
        /// Creates a rift and adds it to the rift system's registry, then broadcasts the list so
        /// clients see it.
        /// </summary>
        public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
        {
            // The rift is placed at the block's centre and 1.5 blocks above the block's base.
            Vec3d pos = posIn.ToVec3d().Add(0.5, 1.5, 0.5);
            float size = sizeIn;
            // The lifetime is dieIn hours plus a random part below one hour. For example, dieIn 60
            // gives an end time 60 to 61 in-game hours after now.
            Rift rift = new Rift
            {
                RiftId = RiftSys.NextRiftId,
                Position = pos,
                Size = size,
                SpawnedTotalHours = Api.World.Calendar.TotalHours,
                DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn,
            };

            // The rift's ID is taken from the rift system, and the rift is stored under that key.
            // An existing entry with the same key would be replaced.
            RiftSys.riftsById[rift.RiftId] = rift;
            // Passing null broadcasts the rift list to every player, not to a single one.
            RiftSys.BroadCastRifts(null);
        }



    /// <summary>
    /// Sets the player's temporal stability to 0, a full drain, and only when the world has the
    /// temporal stability option turned on.
    /// </summary>
    public void RunDealStabilityDMG(EntityPlayer playerIn)
    {
       // The world config must both contain the option and have it true; otherwise the player is
       // untouched.
       if (playerIn.Api.World.Config.HasAttribute("temporalStability") && playerIn.Api.World.Config.GetBool("temporalStability"))
       {
            if (playerIn.WatchedAttributes.HasAttribute("temporalStability"))
            {
                // Changes only a player that already carries the stability attribute, so no new
                // attribute is created.
                playerIn.WatchedAttributes.SetDouble("temporalStability", 0.0);
            }
       }                
    }

        /// <summary>
        /// Creates an entity from its type, positions it, tags it and adds it to the world. The
        /// herd ID 0 passed by the drifter helper puts each spawn in herd 0.
        /// </summary>
        private void DoSpawn(EntityProperties entityType, Vec3d spawnPosition, long herdid)
        {
            // The herd ID is set only on agents; other entity kinds skip that step.
            Entity entity = Api.ClassRegistry.CreateEntity(entityType);
            if (entity is EntityAgent agent)
            {
                agent.HerdId = herdid;
            }

            entity.Pos.SetPos(spawnPosition);
            // Random facing between 0 and 2π radians.
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * ((float)Math.PI * 2f));
            entity.ServerPos.SetFrom(entity.Pos);
            // Fall distance is measured from this point, so the spawn height itself counts as the
            // start of any fall.
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            // Tags the entity with the origin "timedistortion" before it enters the world.
            entity.Attributes.SetString("origin", "timedistortion");
            Api.World.SpawnEntity(entity);
            // Set after spawning, so the flag is present on the live entity from then on.
            entity.Attributes.SetBool("ignoreDaylightFlee", value: true);
        }
    }
}
