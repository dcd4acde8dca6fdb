/*
 * Block entity for a duplication array station that sits on top of a magitrix block and copies
 * that block's runestone and elemental crystal tiers. A 250 ms tick on both sides reads the tiers
 * from the block entity directly below. The hover text then uses the runestone tier to warn when
 * the player's selected spell is above it, or when the spell cannot be duplicated. Its eight-slot
 * inventory is built in the constructor, gets block-defined spoilage and transition multipliers in
 * Initialize, and is dropped when the block is removed or broken. On the client a 50 ms tick keeps
 * a looping animation running, and right clicks are always refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.item.tool;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.interfaces;
using dravolor.src.system.spell;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity.station.extra
{
    public class BlockEntityStationDuplicationArrayRM : BlockEntityStationGenericRM
    {
           
        //.......................................
        // variables
        //.......................................
        #region variables

        public static string NAME { get; } = "BlockEntityStationDuplicationArrayRM";

        /// <summary>
        /// Resolved through the animatable behavior on every access, so it is null whenever the
        /// block has no such behavior; each use guards against that.
        /// </summary>
        private BlockEntityAnimationUtil animUtil
        {
            get { return GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
        }

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "BlockPrismOfDuplicationContents";
        public virtual string DialogTitle => Lang.Get("dravolor:block-title");

        /// <summary>
        /// Filled by OnGameTick from the magitrix below, and set back to 0 when none is there.
        /// </summary>
        public int RunestoneTier { get; set; }
        public int ElementalCrystalTier { get; set; }
        private List<MultiblockStructure> msPossibleList = new List<MultiblockStructure>();
        #endregion
        #region slots

        /// <summary>
        /// Index constants for the inventory; slot 0 is input and slot 1 is output.
        /// </summary>
        public int SlotInput = 0;
        public int SlotOutput = 1;

        #endregion
        #region util

        #endregion

        //.......................................
        // methods
        //.......................................
        #region base methods

        /**
         * Create the Block entity and 
         * initialise the inventory of the block
         */
        public BlockEntityStationDuplicationArrayRM() : base()
        {
            // Set before the inventory is built because it gives the slot count.
            MaxSlots = 8;

            // The slot factory returns a plain ItemSlot for every index, so no slot restricts what
            // it holds.
            inventory = new InventoryGeneric(MaxSlots,
                null, null, (id, self) =>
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

            // Every slot change goes through OnSlotModified. InitInventory subscribes again only
            // when it has to create a new inventory itself.
            inventory.SlotModified += OnSlotModified;
        }

        public override void Initialize(ICoreAPI api)
        {
            //Initialise the inventory
            this.InitInventory();

            base.Initialize(api);

            // The position and an id of the form "Block-x/y/z" (for example "Block-10/64/-3") are
            // set before LateInitialize binds the inventory to the world.
            inventory.Pos = this.Pos;
            inventory.LateInitialize(
                "Block-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            //Initialise the animation util
            if (api.World.Side.IsClient())
            {
                // The shape's Y rotation is passed to the animator so the animated model is turned
                // the same way as the placed block.
                float meshAngle = base.Block.Shape.rotateY ;

                animUtil?.InitializeAnimator("duplicationarray", null, null, new Vec3f(0, meshAngle, 0));

                // The client-only 50 ms tick drives the animation.
                RegisterGameTickListener(OnClientGameTick, 50);
            }

            // This tick is registered on both sides, so server and client each keep their own tier
            // copies.
            RegisterGameTickListener(OnGameTick, 250);

            // The tiers start at 0 after every initialisation and stay there until the first tick
            // reads the magitrix, up to 250 ms later.
            RunestoneTier = 0;
            ElementalCrystalTier = 0;

        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // A player whose unlocked-magic flag is missing or false gets a single line instead of
            // any station detail.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {

                base.GetBlockInfo(forPlayer, dsc);

                dsc.AppendLine("================================");

                // Only block variants whose code path contains a hyphen show the tier section.
                if (Block.Code.Path.Contains("-"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-duplicationarray-1"));
                    dsc.AppendLine("================================");
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-maxspelltier", this.RunestoneTier));
                    dsc.AppendLine("================================");
                    // The selected spell's name is read from the client player's watched
                    // attributes. For example, a selected spell of tier 3 with RunestoneTier 2
                    // adds the unstable warning, while equal tiers add nothing.
                    if (DravoLor.FullSpellDictionary[capi.World.Player.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm")].Tier > RunestoneTier)
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-castingtheselectedspellwillbeunstable"));
                    }
                    // Any selected spell whose name contains "transmutation" gets the
                    // cannot-be-duplicated line.
                    if (capi.World.Player.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Contains("transmutation"))
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-magitrix-theselectedspellcannotbeduplicated"));
                    }
                }

            }
        }

        /// <summary>
        /// Nothing beyond the base data is loaded; the tiers are rebuilt by the tick instead.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }
        #endregion
        #region other

        private void InitInventory()
        {

            /**
             * Global Initialisations
             */
            if (this.inventory == null)
            {
                inventory = new InventoryGeneric(MaxSlots, null, null, null);

                inventory.OnInventoryClosed += OnInventoryClosed;
                inventory.OnInventoryOpened += OnInvOpened;
                inventory.SlotModified += OnSlotModified;
            }

           // Per-food-category spoil multipliers and per-transition-type speed multipliers are
           // copied from the block attributes, each only if that attribute exists.
           if (this.Block?.Attributes != null)
           {
                if (this.Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                {
                    inventory.PerishableFactorByFoodCategory = Block.Attributes["spoilSpeedMulByFoodCat"].AsObject<Dictionary<EnumFoodCategory, float>>();
                }
                if (this.Block.Attributes["transitionSpeedMul"].Exists)
                {
                    inventory.TransitionableSpeedMulByType = Block.Attributes["transitionSpeedMul"].AsObject<Dictionary<EnumTransitionType, float>>();
                }
           }

        }
        
        private void OnInvOpened(IPlayer player)
        {
         
        }

        /// <summary>
        /// The dialog is disposed and cleared on close so a later open starts from a fresh one.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
        }

        private void OnSlotModified(int slot)
        {

            // Re-reads the block at this position so Block matches the current variant after a
            // slot change.
            this.Block = this.Api.World.BlockAccessor.GetBlock(this.Pos);

            // Passes true only on the server, which tells clients to redraw; a client-side change
            // is marked without a redraw.
            MarkDirty(Api.Side == EnumAppSide.Server);

            // Marking the chunk modified makes the inventory change part of the next chunk save.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            
            // All three paths return false, so this block never takes the interaction.
            if (                
                !byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
                !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")
                )
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");

                return false;

            }
            else if (!byPlayer.InventoryManager.ActiveHotbarSlot.Empty && byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Item is ItemToolSpellcastingRM)
            {

                //Do not allow interactions from the Spellcasting Tool
                return false;

            }
            
            return false;
        }

        public override void OnBlockRemoved()
        {

            // Contents drop at the block's corner coordinates, before the base removal runs.
            inventory.DropAll(new Vec3d(this.Pos.X, this.Pos.Y, this.Pos.Z));

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // drop contents when explicitly destroyed by player
            inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z));
            base.OnBlockBroken();
        }

        /// <summary>
        /// Overridden empty, so this station runs no sound handling of its own.
        /// </summary>
        protected override void HandleSoundClient(float dt)
        {
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Both branches return true for every variant, so the default chunk mesh is never
            // added for this block.
            if (Block.Code.Path.Contains("-on"))
            {
                return true;

            }else
            {
                return true;
            }
        }

        private void OnGameTick(float dt)
        {

            // The magitrix is expected exactly one block below this one.
            BlockPos inputLocation = this.Pos.AddCopy(0, -1, 0);

            BlockEntityStationMagitrixRM entity = this.BlockAccess.GetBlockEntity(inputLocation) as BlockEntityStationMagitrixRM;

            // With no magitrix below, the tiers go back to 0.
            if (entity != null) {

                RunestoneTier = entity.RunestoneTierCaps;
                ElementalCrystalTier = entity.ElementalCrystalTier;

            }
            else
            {
                RunestoneTier = 0;
                ElementalCrystalTier = 0;
            }


        }

        private void OnClientGameTick(float dt)
        {

            if (this.Block != null && this.animUtil != null && this.Api?.World != null)
            {

                // The animation is restarted whenever its code is missing from the active set, so
                // it comes back within 50 ms if it stops.
                if (!this.animUtil.activeAnimationsByAnimCode.ContainsKey("spellready"))
                {
                    this.animUtil.StartAnimation(new AnimationMetaData()
                    {

                        Animation = "spellready",
                        Code = "spellready",
                        
                        AnimationSpeed = 0.5f,
                        EaseInSpeed = 10,
                        EaseOutSpeed = 10,
                        Weight = 1,
                        BlendMode = EnumAnimationBlendMode.AddAverage

                    });

                }


            }
        }

        /**
         * Send a message to the player
         */
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            // Only the client sends the packet. A call on the server does nothing, so refusals
            // handled there produce no message.
            if (entityIn.World.Side.IsClient())
            {

                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);

            }
        }

        #endregion
    }
}
