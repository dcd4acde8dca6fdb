/*
 * Runs the block entity at the heart of a 5×5 magic multiblock. Every second it probes fixed
 * offsets around its own position for runestones, frames and elemental crystals, and derives flags
 * and tiers from what it finds. The server turns those flags into a completion state and places or
 * clears the block above. Client tick listeners drive the "spellready" animation, the block-info
 * text and a highlight of missing parts that clears itself after a few seconds. Public helpers let
 * other code run the scroll-inscription step, which may destroy crystals and spawn effects, and
 * roll for negative effects on a player: damage, hunger, stability loss, rifts and drifters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Adds the multiblock checks, highlight timer, animation handling and spell side effects on
    /// top of BlockEntityStationGenericRM; the inventory is the 8-slot InventoryGeneric built in
    /// the constructor.
    /// </summary>
    public class BlockEntityStationMagitrixRM : BlockEntityStationGenericRM
    {
        #region public variables

        /// <summary>
        /// Persisted through the tree attributes and only changed by
        /// RunChecksForCompleteMultiblockStructure on the server; the client reads it to decide
        /// whether right-click toggles the missing-block highlight.
        /// </summary>
        public bool MultiblockStructureComplete { get; set; }

        public int CurrentAttachedRunestoneTier { get; set; }

        /// <summary>
        /// Set by RunRunestoneCapUpdate to 0–3 from the shared quality word of the four runestones,
        /// persisted, and shown as the maximum spell tier in GetBlockInfo.
        /// </summary>
        public int RunestoneTierCaps { get; set; }

        /// <summary>
        /// 1 when any crystal code contains "-small", 3 when none does but one contains "-large",
        /// and 0 when a crystal position is not filled; it is persisted like the other tier.
        /// </summary>
        public int ElementalCrystalTier { get; set; }

        /// <summary>
        /// These three flags are not saved; the one-second tick recomputes them on both sides, so
        /// after loading they read false until the first tick.
        /// </summary>
        public bool HasAllRunestones { get; set; }

        public bool HasAllElementalCrystals { get; set; }

        public bool HasAllFrames { get; set; }

        /// <summary>
        /// While true, OnGameTickHighlights counts TimerForHighlightReset up once per second;
        /// Interact starts it and the reset clears it again.
        /// </summary>
        public bool IsTimerForHighlightResetRunning { get; set; }

        /// <summary>
        /// Counts one-second ticks since the last Interact; highlights clear on the tick where it
        /// passes 10, roughly eleven seconds after the click.
        /// </summary>
        public int TimerForHighlightReset { get; set; }

        public static string NAME { get; } = "BlockEntityStationMagitrixRM";

        #endregion



        #region private variables

        /// <summary>
        /// Filled in Initialize from the block's "multiblockStructures" attribute; Interact
        /// compares the world against each entry and highlights the closest one.
        /// </summary>
        private List<MultiblockStructure> msPossibleList = new List<MultiblockStructure>();
        /// <summary>
        /// Fetched as a required mod system in Initialize; SpawnRiftAtLocation needs it to get rift
        /// ids and to register and broadcast new rifts.
        /// </summary>
        protected ModSystemRifts RiftSys;

        #endregion

        /// <summary>
        /// Slot indices into the 8-slot inventory: 0 for input and 1 for output.
        /// </summary>
        public int SlotInput = 0;
        public int SlotOutput = 1;

        /// <summary>
        /// Resolves to null when the block has no BEBehaviorAnimatable, so each caller null-checks
        /// it before starting or stopping animations.
        /// </summary>
        private Vintagestory.GameContent.BlockEntityAnimationUtil animUtil
        {
            get
            {
                return this.GetBehavior<BEBehaviorAnimatable>()?.animUtil;
            }
        }

        public override InventoryBase Inventory
        {
            get
            {
                return this.inventory;
            }
        }

        /// <summary>
        /// The class name the inventory system uses for this block's contents.
        /// </summary>
        public override string InventoryClassName
        {
            get
            {
                return "BlockPrismOfDuplicationContents";
            }
        }

        /// <summary>
        /// Localized title from the "dravolor:block-title" key, virtual so subclasses can supply
        /// their own.
        /// </summary>
        public virtual string DialogTitle
        {
            get
            {
                return Lang.Get("dravolor:block-title");
            }
        }

        /// <summary>
        /// Sets MaxSlots before building the inventory so the slot count is 8, and subscribes
        /// OnSlotModified so any slot change marks the entity and chunk dirty.
        /// </summary>
        public BlockEntityStationMagitrixRM() : base()
        {
            MaxSlots = 8;
            // The slot factory gives every index, slot 0 included, a plain ItemSlot.
            inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
            {
                if (id == 0)
                {
                    return new ItemSlot(self);
                }
                else
                {
                    return new ItemSlot(self);
                }
            });

            // The highlight timer starts stopped; only Interact starts it.
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;

            inventory.SlotModified += OnSlotModified;
        }


   
        /// <summary>
        /// Sets up the inventory, registers the tick listeners, loads the candidate structures and
        /// then runs a first structure check. The inventory has to be ready before base.Initialize,
        /// and the structure check runs last so it sees the loaded world.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            // Runs before base.Initialize so the attribute-driven perish and transition
            // multipliers are in place when the base sets up.
            this.InitInventory();
            base.Initialize(api);
    
            // The inventory id is built from the block position, so position (10, 64, -3) gives
            // "Block-10/64/-3"; the id therefore differs for each placed block.
            this.inventory.Pos = this.Pos;
            this.inventory.LateInitialize("Block-" + this.Pos.X.ToString() + "/" + this.Pos.Y.ToString() + "/" + this.Pos.Z.ToString(), api);



            // Registered on both sides: the server uses it for the full structure check, and both
            // sides use it to refresh the flags and the runestone cap.
            this.RegisterGameTickListener(this.OnGameTick1000, 1000, 0);


            // isRequired makes loading fail here if the rift system is missing, rather than later
            // when a rift is spawned.
            RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(isRequired: true);

            HasAllRunestones = false;
            HasAllElementalCrystals = false;
            HasAllFrames = false;

            // Passes the block shape's Y rotation to the animator so the "magitrix" animation
            // lines up with how the block is placed; the 50 ms listener then keeps the animation
            // state matching the block's on/off code.
            if (api.World.Side.IsClient())
            {
                float yrot = base.Block.Shape.rotateY;

                animUtil?.InitializeAnimator("magitrix", null, null, new Vec3f(0.0f, yrot, 0.0f));

                this.RegisterGameTickListener(this.OnClientGameTick, 50, 0);
            }

            // Client-only: the 500 ms tick clears highlights once the structure is complete, and
            // the 1000 ms tick runs the highlight timeout.
            if (api.World.Side.IsClient())
            {
                this.RegisterGameTickListener(this.OnGameTickMultiblockStructure, 500, 0);
                this.RegisterGameTickListener(this.OnGameTickHighlights, 1000, 0);
            }

            // Each JSON entry becomes a MultiblockStructure and is prepared with InitForUse before
            // being added; without Attributes the list stays empty.
            if (base.Block.Attributes != null)
            {
                foreach (JsonObject jsonVariant in base.Block.Attributes["multiblockStructures"].AsArray())
                {
                    MultiblockStructure ms = jsonVariant.AsObject<MultiblockStructure>(null);
                    ms.InitForUse(0f);
                    this.msPossibleList.Add(ms);
                }
            }

            // First check at load time; on the client it returns without doing anything because it
            // only acts on the server side.
            this.RunChecksForCompleteMultiblockStructure(api.World, this.Pos);
        }

        /// <summary>
        /// Writes the tooltip only for players whose watched attribute
        /// "entitybehavior-player-ismagicunlocked_rm" is true; any other player sees a single
        /// "beyond your comprehension" line instead.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            //Check if player has magic unlock attribute, if true then continue
            if (forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                base.GetBlockInfo(forPlayer, dsc);
                dsc.AppendLine("================================");
                dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-maxspelltier", RunestoneTierCaps));
                dsc.AppendLine("================================");
                // The placement hint only shows on the client while the structure is incomplete,
                // which is when OnPlayerRightClick toggles the highlight.
                if (Api.World.Side == EnumAppSide.Client && !MultiblockStructureComplete){

                    IPlayer player = this.capi.World.Player;

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-rightclicktoshowblockplacement"));
                    dsc.AppendLine("================================");
                }
                // With all three parts present it prints one summary line; otherwise it prints one
                // complete/incomplete line for each part, so the player can tell which part is
                // missing.
                if(HasAllFrames && HasAllRunestones && HasAllElementalCrystals)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-allcomplete"));
                }
                else
                {
                    if(HasAllFrames)
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-framecomplete"));
                    else
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-frameincomplete"));

                    if(HasAllRunestones)
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-runestonecomplete"));
                    else
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-runestoneincomplete"));

                    if(HasAllElementalCrystals)
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-elementalcrystalcomplete"));
                    else
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-elementalcrystalincomplete"));
                }
            }
            else dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        }

        /// <summary>
        /// Restores only the completion flag and the two tiers, with defaults false/0; the keys
        /// must match ToTreeAttributes exactly or the saved values would be lost.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            this.MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", false);
            this.RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm", 0);
            this.ElementalCrystalTier = tree.GetInt("blockentity-oculusanchor-elementalcrystaltier-caps_rm", 0);

        }


        /// <summary>
        /// Saves the same three values FromTreeAttributes reads back; the HasAll flags are left out
        /// because the tick rebuilds them.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", this.MultiblockStructureComplete);    
            tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);
            tree.SetInt("blockentity-oculusanchor-elementalcrystaltier-caps_rm", ElementalCrystalTier);

        }
       
        /// <summary>
        /// Ensures an inventory exists and applies the per-food-category spoil and transition speed
        /// multipliers from block attributes when those keys exist.
        /// </summary>
        private void InitInventory()
        {
            // The constructor already builds the inventory, so this block only runs if inventory
            // is null at this point; it then also hooks the open, close and modify events.
            if (inventory == null)
            {
                inventory = new InventoryGeneric(MaxSlots, null, null);
                inventory.OnInventoryClosed += OnInventoryClosed;
                inventory.OnInventoryOpened += OnInvOpened;
                inventory.SlotModified += OnSlotModified;
            }

            // Block can be null before base initialization, so the null-conditional skips the
            // attribute lookups in that case.
            if (Block?.Attributes != null)
            {
                if (Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                {
                    inventory.PerishableFactorByFoodCategory = Block.Attributes["spoilSpeedMulByFoodCat"].AsObject<Dictionary<EnumFoodCategory, float>>();
                }
                if (Block.Attributes["transitionSpeedMul"].Exists)
                {
                    inventory.TransitionableSpeedMulByType = Block.Attributes["transitionSpeedMul"].AsObject<Dictionary<EnumTransitionType, float>>();
                }
            }
        }
        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Disposes and forgets the dialog so a later open creates a fresh one.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
        }

        /// <summary>
        /// Re-reads the block at Pos so Block reflects the current variant, then marks the entity
        /// dirty, asking for a client redraw only when running on the server, and flags the chunk
        /// so the change is saved.
        /// </summary>
        private void OnSlotModified(int slot)
        {

            Block = Api.World.BlockAccessor.GetBlock(Pos);

            this.MarkDirty(Api.Side == EnumAppSide.Server);
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// A fixed stack limit of 64.
        /// </summary>
        public int getInventoryStackLimit()
        {
            return 64;
        }

        /// <summary>
        /// Gates interaction on the magic-unlock watched attribute, then on the client toggles the
        /// missing-block highlight while the structure is incomplete. Every path returns false.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            //Check if player has magic unlock attribute, if true then continue
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                this.SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
           
            // On the first click Interact draws the highlight and sets CanSeeMissingBlocks; a
            // second click while a highlight exists clears it, so repeated clicks alternate
            // between showing and hiding.
            if (Api.World.Side == EnumAppSide.Client && !MultiblockStructureComplete)
            {
                if (CanSeeMissingBlocks && this.msHighlighted != null)
                {
                    this.msHighlighted?.ClearHighlights(Api.World, byPlayer);
                    this.msHighlighted = null;
                    CanSeeMissingBlocks = false;
                }
                else
                {
                    this.Interact(byPlayer, true);
                    CanSeeMissingBlocks = true;
                }              
            }

            return false;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        /// <summary>
        /// Drops every inventory stack at the block's corner coordinates, then lets the base finish
        /// breaking the block.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z));

            base.OnBlockBroken();
        }


        /// <summary>
        /// Measures every candidate structure against the world, picks the one with the fewest
        /// incomplete blocks and, if it is not finished, stores it in msHighlighted and highlights
        /// it on the client. It returns true only when that structure has no incomplete blocks and
        /// the player's active hotbar slot is empty.
        /// </summary>
        public bool Interact(IPlayer byPlayer, bool preferThis)
        {
            // Restarting the timer here keeps a fresh highlight visible for the full timeout even
            // if an older one was about to expire.
            IsTimerForHighlightResetRunning = true;
            TimerForHighlightReset = 0;
            
            // One entry per candidate structure; msPossibleList must hold at least one entry
            // because index tmpSelected, which starts at 0, is read after the loops.
            int[] validBlocks = new int[this.msPossibleList.Count];
            int[] invalidBlocks = new int[this.msPossibleList.Count];
            int tmpSelected = 0;
            BlockPos minPos = this.Pos;

            for (int l = 0; l < this.msPossibleList.Count; l++)
            {
                int validBlockCount = 0;
                // The delegate raises validBlockCount once for each time InCompleteBlockCount
                // invokes it for this structure; the total goes into validBlocks and feeds the
                // "incomplete" error text.
                PositionMismatchDelegate bE = delegate(Block haveBlock, AssetLocation wantLoc)
				{
                    validBlockCount++;
				};
                invalidBlocks[l] = this.msPossibleList[l].InCompleteBlockCount(this.Api.World, this.Pos, bE);
                validBlocks[l] = validBlockCount;
            }
            // Strict less-than keeps the first structure on ties, so invalid counts [5, 2, 2]
            // select index 1.
            int npos = int.MaxValue;
            for (int y = 0; y < this.msPossibleList.Count; y++)
            {
                if (invalidBlocks[y] < npos)
                {
                    npos = invalidBlocks[y];
                    tmpSelected = y;
                }
            }

            // Only an unfinished structure becomes msHighlighted; a finished one leaves the
            // previous value in place.
            if (invalidBlocks[tmpSelected] > 0)
            {
                this.msHighlighted = this.msPossibleList[tmpSelected];
            }

            if (invalidBlocks[tmpSelected] > 0)
            {
                // The in-game error only fires when the delegate counter is above zero and a
                // client API exists, and it passes that count into the message.
                if (validBlocks[tmpSelected] > 0)
                {
                    ICoreClientAPI capi = this.capi;
                    if (capi != null)
                    {
                        capi.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-magicstationmatrix-incomplete", validBlocks[tmpSelected]));
                    }
                }
                // Highlights are drawn relative to the entity's own position and only on the
                // client, and an unfinished structure always makes Interact return false.
                if (this.Api.Side == EnumAppSide.Client)
                {
                    this.msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, minPos);
                }              
                return false;
            }

            // With the structure complete, an empty hand returns true and holding an item returns
            // false.
            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Empty)
            {
                return true;
            }

            else{
                return false;
            }
        }


        /// <summary>
        /// Applies a wildcard replacement to every block code key in the structure's BlockNumbers
        /// while keeping each count. Pairs are collected first because changing a Dictionary's keys
        /// while enumerating it throws.
        /// </summary>
        public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
        {
            Dictionary<AssetLocation, AssetLocation> tempDictionary = new Dictionary<AssetLocation, AssetLocation>();
            // Keys for which WildCardReplace returns null are left unchanged.
            foreach (KeyValuePair<AssetLocation, int> item in ms.BlockNumbers)
            {
                AssetLocation tempLocation = WildcardUtil.WildCardReplace(item.Key, search, replace);
                if (tempLocation != null)
                {
                    tempDictionary.Add(item.Key, tempLocation);
                }
            }
            // Re-keys each collected pair after the enumeration ends, so the dictionary is never
            // modified while it is being read.
            foreach(KeyValuePair<AssetLocation, AssetLocation> item in tempDictionary)
            {
                ChangeKeyInDict(ms.BlockNumbers, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Moves a value from oldKey to newKey. It returns false and changes nothing when oldKey is
        /// absent; if newKey already exists, the indexer overwrites its value.
        /// </summary>
        public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (!dict.Remove(oldKey, out value))
                return false;

            dict[newKey] = value;
            return true;
        }
        /// <summary>
        /// The return value tells the tesselator whether to skip the default block mesh: it is
        /// skipped for codes containing "-on" and kept for all others.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (this.Block.Code.Path.Contains("-on"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Runs every 50 ms on the client and keeps the "spellready" animation running for any
        /// block whose code lacks "-off", stopping it for "-off" variants.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            if (Block != null && animUtil != null && !this.Block.Code.Path.Contains("-off"))
            {
                if (Api?.World != null)
                {
                    // The active-animation check stops the animation from being restarted, and its
                    // ease-in replayed, on every 50 ms tick.
                    if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spellready"))
                    {
                        this.animUtil.StartAnimation(new AnimationMetaData
                        {
                            Animation = "spellready",
                            Code = "spellready",
                            AnimationSpeed = .5f,
                            EaseInSpeed = 10f,
                            EaseOutSpeed = 10f,
                            Weight = 1f,
                            BlendMode = EnumAnimationBlendMode.AddAverage
                        });
                    }

                    return;
                }
            }

            // Reached only when the first branch did not return, so an "-off" block stops the
            // animation if it is still playing.
            if (Block != null && animUtil != null && this.Block.Code.Path.Contains("-off"))
            {
                if(animUtil.activeAnimationsByAnimCode.ContainsKey("spellready"))
                {
                    animUtil.StopAnimation("spellready");
                }
            }
        } 









        /// <summary>
        /// Every 500 ms on the client, once the synced completion flag is true, drops any leftover
        /// highlight so a finished structure shows no missing-block markers.
        /// </summary>
        private void OnGameTickMultiblockStructure(float dt)
        {
            if (this.MultiblockStructureComplete)
            {
                if (this.Api.World.Side.IsClient())
                {
                    IPlayer player = this.capi.World.Player;

                    this.msHighlighted?.ClearHighlights(Api.World, player);
                    this.msHighlighted = null;
                }
            }
        }

        /// <summary>
        /// Counts one step per second while the timer runs; when the count passes 10 it clears the
        /// highlight and stops and zeroes the timer. Starting from 0, the eleventh tick reaches 11
        /// and triggers the clear.
        /// </summary>
        private void OnGameTickHighlights(float dt)
        {
            if (IsTimerForHighlightResetRunning)
            {
                TimerForHighlightReset++;
            }

            // The clear also resets the counter, so it does not fire again on the next tick unless
            // Interact restarts it.
            if(TimerForHighlightReset > 10)
            {

                if (this.Api.World.Side.IsClient())
                {
                    IPlayer player = this.capi.World.Player;

                    this.msHighlighted?.ClearHighlights(Api.World, player);
                    this.msHighlighted = null;
                }
                IsTimerForHighlightResetRunning = false;
                TimerForHighlightReset = 0;
            }
        }

        /// <summary>
        /// The once-per-second refresh. The full check acts only on the server. The cap update and
        /// the three part checks run on both sides, which is how the client gets the HasAll flags
        /// and cap it shows in the tooltip.
        /// </summary>
        private void OnGameTick1000(float dt)
        {
            // Runs first, so its swap of the block above uses flags freshly computed inside it
            // rather than values from the previous tick.
            this.RunChecksForCompleteMultiblockStructure(Api.World, this.Pos);

            this.RunRunestoneCapUpdate(Api.World, this.Pos);
            
            // These three calls recompute the same flags the full check already set, and they also
            // run on the client, where the full check does nothing.
            this.CheckIfRunestonesAreComplete(Api.World,this.Pos);
            this.CheckIfFramesAreComplete(Api.World, this.Pos);
            this.CheckIfElementalCrystalsAreComplete(Api.World, this.Pos);
        }

        protected override void HandleSoundClient(float dt)
        {
        }

        /// <summary>
        /// Sends the localized message packet only from the client side, where this entity's
        /// right-click handler runs.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }




  
        /// <summary>
        /// On the server, resets the three flags, probes every required position around pos and
        /// sets the flags. It then flips MultiblockStructureComplete when the combined result
        /// changes, placing "dravolor:duplicationarray-normal" one block above pos on completion
        /// and setting that spot to air when completion is lost.
        /// </summary>
        protected void RunChecksForCompleteMultiblockStructure(IWorldAccessor world, BlockPos pos)
        {
            if (world.Api.Side == EnumAppSide.Server)
            {
                if (pos != null)                
                {
                    // Cleared first so a flag only ends up true when its check passes on this run;
                    // frames in particular are never set false later in this method.
                    this.HasAllRunestones = false;
                    this.HasAllElementalCrystals = false;
                    this.HasAllFrames = false;

                    // Runestones sit two blocks out along +X, -X, +Z and -Z on the same layer as
                    // the entity.
                    BlockPos topNorthRuneStone = pos.AddCopy(2, 0, 0);
                    BlockPos topSouthRuneStone = pos.AddCopy(-2, 0, 0);
                    BlockPos topWestRuneStone = pos.AddCopy(0, 0, 2);
                    BlockPos topEastRuneStone = pos.AddCopy(0, 0, -2);

                    // Sixteen frame positions on the base layer: the eight neighbours of the
                    // centre, plus the eight edge cells of the 5×5 ring that are neither on an
                    // axis (runestones) nor corners.
                    BlockPos frameNorth1 = pos.AddCopy(-1, 0, 0);
                    BlockPos frameNorth2 = pos.AddCopy(1, 0, 0);
                    BlockPos frameSouth1 = pos.AddCopy(0, 0, -1);
                    BlockPos frameSouth2 = pos.AddCopy(0, 0, 1);
                    BlockPos frameWest1 = pos.AddCopy(1, 0, 1);
                    BlockPos frameWest2 = pos.AddCopy(1, 0, -1);
                    BlockPos frameEast1 = pos.AddCopy(-1, 0, 1);
                    BlockPos frameEast2 = pos.AddCopy(-1, 0, -1);
                    BlockPos frameNorthEast1 = pos.AddCopy(-2, 0, 1);
                    BlockPos frameNorthEast2 = pos.AddCopy(-2, 0, -1);
                    BlockPos frameSouthEast1 = pos.AddCopy(2, 0, 1);
                    BlockPos frameSouthEast2 = pos.AddCopy(2, 0, -1);
                    BlockPos frameSouthWest1 = pos.AddCopy(1, 0, -2);
                    BlockPos frameSouthWest2 = pos.AddCopy(-1, 0, -2);
                    BlockPos frameNorthWest1 = pos.AddCopy(1, 0, 2);
                    BlockPos frameNorthWest2 = pos.AddCopy(-1, 0, 2);

                    // The four corners of the 5×5 square, one layer up, are also frames.
                    BlockPos frameSouth1Top1 = pos.AddCopy(2, 1, 2);
                    BlockPos frameSouth1Top2 = pos.AddCopy(2, 1, -2);
                    BlockPos frameSouth2Top1 = pos.AddCopy(-2, 1, 2);
                    BlockPos frameSouth2Top2 = pos.AddCopy(-2, 1, -2);

                    // Eight crystal positions one layer up, directly above the eight outer-ring
                    // frame positions below.
                    BlockPos frameNorthEast1EC = pos.AddCopy(-2, 1, 1);
                    BlockPos frameNorthEast2EC = pos.AddCopy(-2, 1, -1);
                    BlockPos frameSouthWest1EC = pos.AddCopy(2, 1, 1);
                    BlockPos frameSouthWest2EC = pos.AddCopy(2, 1, -1);
                    BlockPos frameSouthEast1EC = pos.AddCopy(1, 1, -2);
                    BlockPos frameSouthEast2EC = pos.AddCopy(-1, 1, -2);
                    BlockPos frameNorthWest1EC = pos.AddCopy(1, 1, 2);
                    BlockPos frameNorthWest2EC = pos.AddCopy(-1, 1, 2);

                    // All four runestone positions must hold a BlockRunestoneRM before their codes
                    // are compared.
                    if (
                        //Check for runestones
                        world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)) is BlockRunestoneRM)
                    {
                        // All four codes must share one quality word, checked as mastercraft, then
                        // advanced, then basic. Three "advanced" and one "basic" match none of the
                        // tests, so HasAllRunestones stays false.
                        if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("mastercraft")
                            && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("mastercraft")
                            && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("mastercraft")
                            && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("mastercraft"))
                        {
                            this.HasAllRunestones = true;

                        }
                        else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("advanced")
                            && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("advanced")
                            && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("advanced")
                            && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("advanced"))
                        {
                            this.HasAllRunestones = true;
                        }
                        else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("basic")
                            && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("basic")
                            && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("basic")
                            && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("basic"))
                        {
                            this.HasAllRunestones = true;
                        }
                        else
                        {
                            this.HasAllRunestones = false;
                        }

                    }
                    else
                    {
                        this.HasAllRunestones = false;
                    }


                    // All twenty frame positions, sixteen below and four corners above, must hold
                    // a BlockMultiblockMagicFrameRM.
                    if (
                        //Check for frames
                        world.BlockAccessor.GetBlock(new BlockPos(frameNorth1.X, frameNorth1.Y, frameNorth1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorth2.X, frameNorth2.Y, frameNorth2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1.X, frameSouth1.Y, frameSouth1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2.X, frameSouth2.Y, frameSouth2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameWest1.X, frameWest1.Y, frameWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameWest2.X, frameWest2.Y, frameWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameEast1.X, frameEast1.Y, frameEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameEast2.X, frameEast2.Y, frameEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1.X, frameNorthEast1.Y, frameNorthEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2.X, frameNorthEast2.Y, frameNorthEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1.X, frameSouthEast1.Y, frameSouthEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2.X, frameSouthEast2.Y, frameSouthEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1.X, frameSouthWest1.Y, frameSouthWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2.X, frameSouthWest2.Y, frameSouthWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1.X, frameNorthWest1.Y, frameNorthWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2.X, frameNorthWest2.Y, frameNorthWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1Top1.X, frameSouth1Top1.Y, frameSouth1Top1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1Top2.X, frameSouth1Top2.Y, frameSouth1Top2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2Top1.X, frameSouth2Top1.Y, frameSouth2Top1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2Top2.X, frameSouth2Top2.Y, frameSouth2Top2.Z)) is BlockMultiblockMagicFrameRM)
                    {
                        this.HasAllFrames = true;
                    }


                    // Each of the eight crystal positions may hold any of the neutral, light or
                    // dark crystal types, mixed freely.
                    if(
                        //Check for elemental crystals
                        (world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalDarkRM))
                    {

                        // A single "-small" crystal makes the tier 1 even if the others are large.
                        // Tier 3 needs at least one "-large" and no "-small". If neither word
                        // appears, ElementalCrystalTier keeps its earlier value.
                        if (world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)).Code.Path.Contains("-small")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)).Code.Path.Contains("-small")
                           )
                        {
                            this.ElementalCrystalTier = 1; //SMALL
                        }
                        else if(
                           world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)).Code.Path.Contains("-large")
                           || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)).Code.Path.Contains("-large")
                           )
                        {
                            this.ElementalCrystalTier = 3; //LARGE
                        }

                        this.HasAllElementalCrystals = true;

                    }
                    else
                    {
                        this.ElementalCrystalTier = 0;
                        this.HasAllElementalCrystals = false;
                    }
                   


                    // Only a change of state touches the world: the block above is placed on the
                    // transition to complete and cleared on the transition to incomplete, not
                    // rewritten every second.
                    if(!MultiblockStructureComplete)
                    {
                        if (
                            this.HasAllRunestones
                            && this.HasAllFrames
                            && this.HasAllElementalCrystals
                            )
                        {
                            // Setting the flag before editing the world and then calling
                            // MarkDirty(true) makes the new state persist and reach clients in the
                            // same update.
                            MultiblockStructureComplete = true;

                            BlockPos posTop = this.Pos.AddCopy(0, 1, 0);

                            // Resolved by asset code; its LightHsv is used to clear light at the
                            // spot above, and its id becomes the new block there.
                            Block swapblock = this.Api.World.GetBlock(new AssetLocation("dravolor", "duplicationarray-normal"));

                            BlockAccess.SetBlock(swapblock.Id, posTop);

                            BlockAccess.RemoveBlockLight(swapblock.LightHsv, posTop);

                            BlockAccess.MarkBlockDirty(posTop);
                            BlockAccess.MarkBlockEntityDirty(posTop);
                            this.MarkDirty(true, null);
                        }
                    }
                    else
                    {
                        if (
                          !this.HasAllRunestones
                            || !this.HasAllFrames
                            || !this.HasAllElementalCrystals
                            )
                        {
                            MultiblockStructureComplete = false;

                            BlockPos posTop = this.Pos.AddCopy(0, 1, 0);

                            Block swapblock = this.Api.World.GetBlock(new AssetLocation("dravolor", "duplicationarray-normal"));

                            // Id 0 sets the block above to air; the array block's LightHsv is
                            // still looked up so its light can be removed from that spot.
                            BlockAccess.SetBlock(0, posTop);

                            BlockAccess.RemoveBlockLight(swapblock.LightHsv, posTop);

                            BlockAccess.MarkBlockDirty(posTop);
                            BlockAccess.MarkBlockEntityDirty(posTop);
                            this.MarkDirty(true, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes HasAllRunestones with the same four axis positions and the same
        /// shared-quality rule as the full check, but on either side and without touching tier or
        /// completion state.
        /// </summary>
        protected void CheckIfRunestonesAreComplete(IWorldAccessor world, BlockPos pos)
        {
            BlockPos topNorthRuneStone = pos.AddCopy(2, 0, 0);
            BlockPos topSouthRuneStone = pos.AddCopy(-2, 0, 0);
            BlockPos topWestRuneStone = pos.AddCopy(0, 0, 2);
            BlockPos topEastRuneStone = pos.AddCopy(0, 0, -2);

            if (
                        //Check for runestones
                        world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)) is BlockRunestoneRM)
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("mastercraft"))
                {
                    this.HasAllRunestones = true;

                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("advanced"))
                {
                    this.HasAllRunestones = true;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("basic"))
                {
                    this.HasAllRunestones = true;
                }
                else
                {
                    this.HasAllRunestones = false;
                }

            }
            else
            {
                this.HasAllRunestones = false;
            }
        }

        /// <summary>
        /// Recomputes HasAllFrames from the same twenty positions as the full check, setting it
        /// false when any one is missing.
        /// </summary>
        protected void CheckIfFramesAreComplete(IWorldAccessor world, BlockPos pos)
        {
            BlockPos frameNorth1 = pos.AddCopy(-1, 0, 0);
            BlockPos frameNorth2 = pos.AddCopy(1, 0, 0);
            BlockPos frameSouth1 = pos.AddCopy(0, 0, -1);
            BlockPos frameSouth2 = pos.AddCopy(0, 0, 1);
            BlockPos frameWest1 = pos.AddCopy(1, 0, 1);
            BlockPos frameWest2 = pos.AddCopy(1, 0, -1);
            BlockPos frameEast1 = pos.AddCopy(-1, 0, 1);
            BlockPos frameEast2 = pos.AddCopy(-1, 0, -1);
            BlockPos frameNorthEast1 = pos.AddCopy(-2, 0, 1);
            BlockPos frameNorthEast2 = pos.AddCopy(-2, 0, -1);
            BlockPos frameSouthEast1 = pos.AddCopy(2, 0, 1);
            BlockPos frameSouthEast2 = pos.AddCopy(2, 0, -1);
            BlockPos frameSouthWest1 = pos.AddCopy(1, 0, -2);
            BlockPos frameSouthWest2 = pos.AddCopy(-1, 0, -2);
            BlockPos frameNorthWest1 = pos.AddCopy(1, 0, 2);
            BlockPos frameNorthWest2 = pos.AddCopy(-1, 0, 2);

            BlockPos frameSouth1Top1 = pos.AddCopy(2, 1, 2);
            BlockPos frameSouth1Top2 = pos.AddCopy(2, 1, -2);
            BlockPos frameSouth2Top1 = pos.AddCopy(-2, 1, 2);
            BlockPos frameSouth2Top2 = pos.AddCopy(-2, 1, -2);

            if (
                        //Check for frames
                        world.BlockAccessor.GetBlock(new BlockPos(frameNorth1.X, frameNorth1.Y, frameNorth1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorth2.X, frameNorth2.Y, frameNorth2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1.X, frameSouth1.Y, frameSouth1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2.X, frameSouth2.Y, frameSouth2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameWest1.X, frameWest1.Y, frameWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameWest2.X, frameWest2.Y, frameWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameEast1.X, frameEast1.Y, frameEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameEast2.X, frameEast2.Y, frameEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1.X, frameNorthEast1.Y, frameNorthEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2.X, frameNorthEast2.Y, frameNorthEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1.X, frameSouthEast1.Y, frameSouthEast1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2.X, frameSouthEast2.Y, frameSouthEast2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1.X, frameSouthWest1.Y, frameSouthWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2.X, frameSouthWest2.Y, frameSouthWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1.X, frameNorthWest1.Y, frameNorthWest1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2.X, frameNorthWest2.Y, frameNorthWest2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1Top1.X, frameSouth1Top1.Y, frameSouth1Top1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth1Top2.X, frameSouth1Top2.Y, frameSouth1Top2.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2Top1.X, frameSouth2Top1.Y, frameSouth2Top1.Z)) is BlockMultiblockMagicFrameRM
                        && world.BlockAccessor.GetBlock(new BlockPos(frameSouth2Top2.X, frameSouth2Top2.Y, frameSouth2Top2.Z)) is BlockMultiblockMagicFrameRM)
            {
                this.HasAllFrames = true;
            }
            else
            {
                this.HasAllFrames = false;
            }
        }

        /// <summary>
        /// Recomputes HasAllElementalCrystals from the eight upper positions, accepting the same
        /// three crystal types, but leaves ElementalCrystalTier alone.
        /// </summary>
        protected void CheckIfElementalCrystalsAreComplete(IWorldAccessor world, BlockPos pos)
        {
            BlockPos frameNorthEast1EC = pos.AddCopy(-2, 1, 1);
            BlockPos frameNorthEast2EC = pos.AddCopy(-2, 1, -1);
            BlockPos frameSouthWest1EC = pos.AddCopy(2, 1, 1);
            BlockPos frameSouthWest2EC = pos.AddCopy(2, 1, -1);
            BlockPos frameSouthEast1EC = pos.AddCopy(1, 1, -2);
            BlockPos frameSouthEast2EC = pos.AddCopy(-1, 1, -2);
            BlockPos frameNorthWest1EC = pos.AddCopy(1, 1, 2);
            BlockPos frameNorthWest2EC = pos.AddCopy(-1, 1, 2);

            if (
                        //Check for elemental crystals
                        (world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast1EC.X, frameNorthEast1EC.Y, frameNorthEast1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthEast2EC.X, frameNorthEast2EC.Y, frameNorthEast2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest1EC.X, frameSouthWest1EC.Y, frameSouthWest1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthWest2EC.X, frameSouthWest2EC.Y, frameSouthWest2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast1EC.X, frameSouthEast1EC.Y, frameSouthEast1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameSouthEast2EC.X, frameSouthEast2EC.Y, frameSouthEast2EC.Z)) is BlockElementalCrystalDarkRM)

                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest1EC.X, frameNorthWest1EC.Y, frameNorthWest1EC.Z)) is BlockElementalCrystalDarkRM)
                        && (world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalNeutralRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalLightRM
                        || world.BlockAccessor.GetBlock(new BlockPos(frameNorthWest2EC.X, frameNorthWest2EC.Y, frameNorthWest2EC.Z)) is BlockElementalCrystalDarkRM))
            {
                this.HasAllElementalCrystals = true;
            }
            else
            {
                this.HasAllElementalCrystals = false;
            }
        }


        /// <summary>
        /// Sets RunestoneTierCaps to 3, 2 or 1 when all four runestones share mastercraft, advanced
        /// or basic codes, and to 0 otherwise. For example, four "advanced" runestones give 2.
        /// </summary>
        protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
        {
            // Default offsets, kept only when the block's last code part is none of north, south,
            // east or west.
            BlockPos topNorthRuneStone = pos.AddCopy(-2, 0, -1);
            BlockPos topSouthRuneStone = pos.AddCopy(-2, 0, 1);
            BlockPos topWestRuneStone = pos.AddCopy(2, 0, -1);
            BlockPos topEastRuneStone = pos.AddCopy(2, 0, 1);

            // For all four facings the same axis offsets are chosen, matching the runestone
            // positions used by the other checks.
            if (this.Block.LastCodePart().Equals("north") || this.Block.LastCodePart().Equals("south"))
            {
                topNorthRuneStone = pos.AddCopy(2, 0, 0);
                topSouthRuneStone = pos.AddCopy(-2, 0, 0);
                topWestRuneStone = pos.AddCopy(0, 0, 2);
                topEastRuneStone = pos.AddCopy(0, 0, -2);
            }

            if (this.Block.LastCodePart().Equals("east") || this.Block.LastCodePart().Equals("west"))
            {
                topNorthRuneStone = pos.AddCopy(2, 0, 0);
                topSouthRuneStone = pos.AddCopy(-2, 0, 0);
                topWestRuneStone = pos.AddCopy(0, 0, 2);
                topEastRuneStone = pos.AddCopy(0, 0, -2);
            }

            // Any missing runestone, or runestones of mixed quality, leaves the cap at 0.
            if (
                        //Check for runestones
                        world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)) is BlockRunestoneRM
                        && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)) is BlockRunestoneRM)
            {
                if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("mastercraft")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("mastercraft"))
                {

                    this.RunestoneTierCaps = 3;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("advanced")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("advanced"))
                {
                    this.RunestoneTierCaps = 2;
                }
                else if (world.BlockAccessor.GetBlock(new BlockPos(topNorthRuneStone.X, topNorthRuneStone.Y, topNorthRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topSouthRuneStone.X, topSouthRuneStone.Y, topSouthRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topWestRuneStone.X, topWestRuneStone.Y, topWestRuneStone.Z)).Code.Path.Contains("basic")
                    && world.BlockAccessor.GetBlock(new BlockPos(topEastRuneStone.X, topEastRuneStone.Y, topEastRuneStone.Z)).Code.Path.Contains("basic"))
                {
                    this.RunestoneTierCaps = 1;
                }
                else
                {
                    this.RunestoneTierCaps = 0;

                }

            }
            else
            {
                this.RunestoneTierCaps = 0;
            }
        }

        /// <summary>
        /// Walks the 5×5 layer one above the entity, 25 positions from (-2,1,-2) to (2,1,2), which
        /// is where the crystals sit. For each crystal found it rolls whether the crystal is
        /// destroyed and spawns a rune effect on it.
        /// </summary>
        public void RunCompleteScrollInscription(int spelltierIn)
        {
            BlockPos posStart = this.Pos.AddCopy(-2, 1, -2);
            BlockPos posEnd = this.Pos.AddCopy(2, 1, 2);

            // Begin is called on BlockAccess before the walk and its SetBlock edits.
            this.BlockAccess.Begin();

            this.BlockAccess.WalkBlocks(
                posStart,
                posEnd,
                delegate (Block block, int x, int y, int z) 
                {
                    if (block is BlockElementalCrystalNeutralRM ||
                        block is BlockElementalCrystalLightRM ||
                        block is BlockElementalCrystalDarkRM)
                    {
                        // Next(1, 101) yields 1 to 100, so a configured destruction value of 25
                        // removes the crystal when the roll is 25 or less, a 25% chance.
                        int randomchance = Api.World.Rand.Next(1, 101);

                        // The tier picks which pair of config chances applies. A tier other than
                        // 1, 2 or 3 destroys nothing, and a code with neither "-large-" nor
                        // "-small-" is never destroyed.
                        if(spelltierIn == 3)
                        {

                            // Destruction sets air, marks the position dirty and removes the
                            // crystal's own light, so no glow stays behind.
                            if (block.Code.Path.Contains("-large-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));                                
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                            else if (block.Code.Path.Contains("-small-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                        }

                        if (spelltierIn == 2)
                        {
                            if (block.Code.Path.Contains("-large-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                            else if (block.Code.Path.Contains("-small-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                        }

                        if (spelltierIn == 1)
                        {
                            if (block.Code.Path.Contains("-large-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                            else if (block.Code.Path.Contains("-small-"))
                            {
                                if (randomchance <= DravoLor.config.MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION)
                                {
                                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                                }
                            }
                        }

                        // Runs for every crystal found, destroyed or not, with a one-unit lifetime
                        // and the rune effect name as the attribute.
                        this.RunSpellEffectBlockPos(Api.World, new BlockPos(x, y, z), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
                    }
                },
                false
            );
        }

        /// <summary>
        /// Spawns a "dravolor:entitydummyspelleffects" entity at the block. Its lifetime and a
        /// watched string attribute tell it which effect to show.
        /// </summary>
        private void RunSpellEffectBlockPos(IWorldAccessor worldIn, BlockPos blockposIn, float timetoliveIn, string attributeIn)
        {                
            EntityProperties entityType = worldIn.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = worldIn.ClassRegistry.CreateEntity(entityType);

            // X and Z are offset by 0.5 to centre the effect on the block, while Y stays at the
            // block's bottom face.
            Vec3d position = new Vec3d(blockposIn.X + 0.5, blockposIn.Y, blockposIn.Z + 0.5);

            entity.Pos.SetPos(position);              
            // ServerPos is copied from Pos before spawning so both start at the same point.
            entity.ServerPos.SetFrom(entity.Pos);

            entity.World = worldIn;
            (entity as EntityDummySpellEffectsRM).TimeToLive = timetoliveIn;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", attributeIn);

            worldIn.SpawnEntity(entity);
        }

        /// <summary>
        /// Rolls three independent chances for a player: a wither group of damage, hunger and
        /// stability loss; a mind-shatter group of stability loss and rust sickness; and a
        /// reality-warp group of a rift and drifters. Tiers 1 and 2 have their own tables; any
        /// other tier leaves every chance at 0, and since a roll of 1–100 is never at most 0,
        /// nothing happens.
        /// </summary>
        public void RunAttemptAtNegativeEffect(EntityPlayer playerIn, int tierIn)
        {      
            // Each roll is 1 to 100 inclusive, compared with "roll <= chance", so a chance of 60
            // fires on 60 of the 100 values.
            int randomchanceheadace = playerIn.World.Rand.Next(1, 101);
            int randomchancebodywither = playerIn.World.Rand.Next(1, 101);
            int randomchancemindshatter = playerIn.World.Rand.Next(1, 101);
            int randomchancerealitywarp = playerIn.World.Rand.Next(1, 101);

            int variablebodywitherchance = 0;
            int variableheadachechance = 0;
            int variableheadacheanddamagechance = 0;
            int variabletempdrainchance = 0;
            int variableharmanddrainchance = 0;
            int variablemindshatterchance = 0;
            int variableminddamagechance = 0;
            int variableriftspawnchance = 0;
            int variabledrifterspawnchance = 0;

            // Tier 2 uses higher chances than tier 1, for example a 75 versus 25 chance for the
            // wither group.
            if (tierIn == 2)
            {
                variablebodywitherchance = 75;
                variableheadachechance = 60;
                variableheadacheanddamagechance = 60;
                variabletempdrainchance = 60;
                variableharmanddrainchance = 75;
                variablemindshatterchance = 60;
                variableminddamagechance = 75;
                variableriftspawnchance = 60;
                variabledrifterspawnchance = 60;
            }
            if (tierIn == 1)
            {
                variablebodywitherchance = 25;
                variableheadachechance = 30;
                variableheadacheanddamagechance = 30;
                variabletempdrainchance = 30;
                variableharmanddrainchance = 25;
                variablemindshatterchance = 30;
                variableminddamagechance = 25;
                variableriftspawnchance = 30;
                variabledrifterspawnchance = 30;
            }


            // The wither group runs when its roll is within variablebodywitherchance. At tier 2
            // that means a roll of 75 or less, followed by independent rolls for 6 damage, a 600
            // saturation loss and stability loss.
            if (randomchanceheadace <= variablebodywitherchance)
            {
                int randheadache = playerIn.World.Rand.Next(1, 101);
                int randheadacheanddamage = playerIn.World.Rand.Next(1, 101);
                int randtempdrain = playerIn.World.Rand.Next(1, 101);

                if (randheadache <= variableheadachechance)
                {
                    playerIn.ReceiveDamage(new DamageSource()
                    {
                        Source = EnumDamageSource.Unknown,
                        Type = EnumDamageType.Suffocation
                    }, 3 * tierIn);
                }

                if (randheadacheanddamage <= variableheadacheanddamagechance)
                {
                    // Saturation loss scales with the tier: 300 at tier 1 and 600 at tier 2.
                    playerIn.ReceiveSaturation(-300 * tierIn, EnumFoodCategory.Unknown, 0f, 1f);
                }

                if (randtempdrain <= variabletempdrainchance)
                {
                    this.RunDealStabilityDMG(playerIn);
                }

                // This extra 100 saturation loss and the chat message always apply once the wither
                // group runs, whatever its inner rolls gave.
                playerIn.ReceiveSaturation(-100, EnumFoodCategory.Unknown, 0f, 1f);

                this.SendServerToPlayerMessage(playerIn, "msg-world-yourbodywithers");
            }

            // The mind-shatter group runs when its roll is within variableharmanddrainchance. Its
            // inner stability roll uses variablemindshatterchance, and the rust sickness packet
            // with value 12 is sent every time the group runs.
            if (randomchancebodywither <= variableharmanddrainchance)
            {               
                int randheadacheanddamage = playerIn.World.Rand.Next(1, 101);
                int randtempdrain = playerIn.World.Rand.Next(1, 101);
                int randRustsickness = playerIn.World.Rand.Next(1, 101);
                           
                if (randheadacheanddamage <= variablemindshatterchance)
                {
                    this.RunDealStabilityDMG(playerIn);
                }

                RMHelpers.SendPacketApplyDebuffRustSickness(12, playerIn);

                this.SendServerToPlayerMessage(playerIn, "msg-world-yourmindshatters");
            }

            // The reality-warp group picks a spot near the player and may open a rift and spawn
            // drifters there.
            if (randomchancemindshatter <= variableminddamagechance)
            {
                int randRift = playerIn.World.Rand.Next(1, 101);
                int randOwlie = playerIn.World.Rand.Next(1, 101);
                int randacross = playerIn.World.Rand.Next(1, 101);
                int movementrange = 2;
                // Next(4) - 2 gives an offset from -2 to 1 on each axis.
                int randnum1 = playerIn.World.Rand.Next(2 * movementrange) - movementrange;
                int randnum2 = playerIn.World.Rand.Next(2 * movementrange) - movementrange;
                int randnum3 = playerIn.World.Rand.Next(2 * movementrange) - movementrange;

                Vec3d posPlayer = playerIn.Pos.XYZ;
                Vec3d posRel = new Vec3d();

                // Coordinates are cast to int, which truncates toward zero, then centred with +0.5
                // on X and Z and lifted 2.001 on Y. A player at (10.7, 64.2, 5.3) with offsets (1,
                // 0, -2) gives (11.5, 66.001, 3.5).
                posRel.Set((int)posPlayer.X + randnum1 + 0.5, (int)posPlayer.Y + randnum2 + 0.001 + 2, (int)posPlayer.Z + randnum3 + 0.5);

                if (randRift <= variableriftspawnchance)
                {
                    // Rift size is 3 × tier and its lifetime base is 60 × tier in-game hours, so
                    // tier 2 gives size 6 and 120 hours.
                    this.SpawnRiftAtLocation(posRel.AsBlockPos, 3 * tierIn, 60 * tierIn);
                }

                if (randOwlie <= variabledrifterspawnchance)
                {
                    // One drifter at tier 1; tiers above 1 spawn a second one at the same spot.
                    RunDrifterSpawning(playerIn, posRel);
                    if(tierIn > 1)
                        RunDrifterSpawning(playerIn, posRel);
                }


                this.SendServerToPlayerMessage(playerIn, "msg-world-yourrealitywarps");
            }
        }
        
        /// <summary>
        /// Sends a localized "dravolor:" message to the player's general chat, only when running on
        /// the server, after looking the server player up by UID.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayerOut = byEntityIn.World.PlayerByUid(((EntityPlayer)byEntityIn).PlayerUID) as IServerPlayer;

                serverPlayerOut.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Spawns one "drifter-normal" at the given position through DoSpawn with herd id 0.
        /// </summary>
        private void RunDrifterSpawning(EntityPlayer playerIn, Vec3d spawnPos)
        {
            EntityProperties entityType = playerIn.World.GetEntityType(new AssetLocation("drifter-normal"));
            
            this.DoSpawn(entityType, spawnPos, 0L); 
        }

        /// <summary>
        /// Creates a rift centred on the block and raised 1.5 above its base, gives it the next id
        /// from the rift system, stores it by id and broadcasts the rift list.
        /// </summary>
        public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
        {
            Vec3d posRel = posIn.ToVec3d().Add(0.5, 1.5, 0.5);
            float g = sizeIn;
            // The death time is the current total hours plus a random fraction in [0, 1) plus
            // dieIn, so dieIn = 60 ends the rift between 60 and 61 hours later.
            Rift rift = new Rift
            {
                RiftId = RiftSys.NextRiftId,
                Position = posRel,
                Size = g,
                SpawnedTotalHours = Api.World.Calendar.TotalHours,
                DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn
            };
            // Assigning by id means a rift with an id already present replaces the stored one.
            RiftSys.riftsById[rift.RiftId] = rift;
            RiftSys.BroadCastRifts(null);
        }

        /// <summary>
        /// Sets the player's temporal stability to 0, but only when the world config enables
        /// "temporalStability" and the player already carries that watched attribute; otherwise
        /// nothing changes.
        /// </summary>
        public void RunDealStabilityDMG(EntityPlayer playerIn)
        {
            if(playerIn.Api.World.Config.HasAttribute("temporalStability") && playerIn.Api.World.Config.GetBool("temporalStability"))
            {
                if (playerIn.WatchedAttributes.HasAttribute("temporalStability"))
                {
                    playerIn.WatchedAttributes.SetDouble("temporalStability", 0.0);
                }
            }
        }
        
        /// <summary>
        /// Creates the entity, gives agents the herd id, places it with a random yaw and marks
        /// where it started falling, tags its origin as "timedistortion" and spawns it into the
        /// world.
        /// </summary>
        private void DoSpawn(EntityProperties entityType, Vec3d spawnPosition, long herdid)
        {
            Entity entity = this.Api.ClassRegistry.CreateEntity(entityType);

            if (entity is EntityAgent)
            {
                ((EntityAgent)entity).HerdId = herdid;
            }
            
            entity.Pos.SetPos(spawnPosition);
            // NextDouble times 2π gives a yaw anywhere in one full turn.
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * 2f * MathF.PI);
            entity.ServerPos.SetFrom(entity.Pos);

            // PositionBeforeFalling starts at the spawn point, so later falling is measured from
            // there.
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            entity.Attributes.SetString("origin", "timedistortion");

            this.Api.World.SpawnEntity(entity);

            // This attribute is set after SpawnEntity, so it is in place only from that call on.
            entity.Attributes.SetBool("ignoreDaylightFlee", true); ;

        }

    }
}
