/*
 * Keeps the state of a rift weaver block whose variant segment records what it holds: inert, or
 * charged1, charged2 or charged3 for a rift charge, an etherium or a chimerite item. OnInteract
 * takes one matching item from the hand of a player using an inert block and swaps in the charged
 * variant. TryTake puts the matching item into an empty hand and swaps the block back to inert.
 * When the block is removed, it sends a close request for each rift from the rift system that lies
 * within 2.5 blocks. On the client, inert blocks keep the default mesh, while charged ones skip it
 * and get a spin animation from a 100 ms tick.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity
{
    public class BlockEntityStationRiftWeaverRM : BlockEntityTransient
    {
        public static string NAME { get; } = "BlockEntityStationRiftWeaverRM";

        protected ICoreClientAPI capi;

        public ILoadedSound translocatingSound;

        /// <summary>
        /// Looked up in Initialize and again on placement; OnBlockRemoved reads its nearestRifts to
        /// find the rifts to close.
        /// </summary>
        public ModSystemRifts RiftSystem
        {
            get; set;
        }

        private string OldBlockDomain
        {
            get; set;
        }

        private string OldBlockPath
        {
            get; set;
        }

        // Returns null if the block shape has no animatable behavior.
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        public long lastOwnPlayerCollideMs { get; private set; }

        public long lastEntityCollideMs { get; private set; }


        /// <summary>
        /// Public flag that is saved and loaded with the other attributes, so its value survives
        /// reloads.
        /// </summary>
        public bool HasRiftClose
        {
            get; set;
        }

        private long listenerid1 { get; set; } // tick listener ClientSide.

        public BlockEntityStationRiftWeaverRM() : base()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api is ICoreClientAPI)
            {
                this.capi = api as ICoreClientAPI;
            }
            RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>();

            if (api.World.Side.IsClient())
            {
                float rot = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("riftweaver", null, null, new Vec3f(0, rot, 0));
                // A 100 ms tick lets the spin start soon after the block becomes charged; the id
                // lets the tick remove itself.
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 100, 0);
            }
        }

        /// <summary>
        /// Left empty without calling base, so no info text is added for this block.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetString("blockentity-riftbloom-oldblockdomain_rm", OldBlockDomain);
            tree.SetString("blockentity-riftbloom-oldblockpath_rm", OldBlockPath);
            tree.SetBool("HasRiftClose", HasRiftClose);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            OldBlockDomain = tree.GetString("blockentity-riftbloom-oldblockdomain_rm");
            OldBlockPath = tree.GetString("blockentity-riftbloom-oldblockpath_rm");
            // GetBool gives false when the key is absent from the saved tree.
            HasRiftClose = tree.GetBool("HasRiftClose");
        }

        // Add Charge
        public bool OnInteract(IPlayer byPlayer)
        {
            // Each accepted item maps to one variant: riftcharge to charged1, etherium-normal to
            // charged2 and chimerite-normal to charged3. TryTake applies the same mapping in
            // reverse.
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only an inert block with a non-empty hand reacts, so an already charged weaver never
            // takes a second item.
            if (Block.Code.Path.Contains("-inert-") && !handSlot.Empty)
            {
                if (handSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:riftcharge")))
                {
                    //Server Side Verification
                    if (Api.Side is EnumAppSide.Server)
                    {
                        handSlot.TakeOut(1);
                        handSlot.MarkDirty();
                    }

                    ICoreClientAPI capi = Api as ICoreClientAPI;
                    if (capi != null)
                    {
                        capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    // CodeWithPart replaces path segment 1 with the charged name, and the rest of
                    // the code is kept.
                    Block itemblock = Api.World.GetBlock(Block.CodeWithPart("charged1", 1));
                    Api.World.BlockAccessor.SetBlock(itemblock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);

                    MarkDirty(true);
                    return true;
                }

                // The etherium and chimerite branches follow the same steps but also play a spell
                // effect at the block on the client.
                if (handSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:etherium-normal")))
                {
                    //Server Side Verification
                    if (Api.Side is EnumAppSide.Server)
                    {
                        handSlot.TakeOut(1);
                        handSlot.MarkDirty();
                    }

                    ICoreClientAPI capi = Api as ICoreClientAPI;
                    if (capi != null)
                    {
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");
                        capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    Block itemblock = Api.World.GetBlock(Block.CodeWithPart("charged2", 1));
                    Api.World.BlockAccessor.SetBlock(itemblock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);

                    return true;
                }

                if (handSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:chimerite-normal")))
                {
                    //Server Side Verification
                    if (Api.Side is EnumAppSide.Server)
                    {
                        handSlot.TakeOut(1);
                        handSlot.MarkDirty();
                    }

                    ICoreClientAPI capi = Api as ICoreClientAPI;
                    if (capi != null)
                    {
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");
                        capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    Block itemblock = Api.World.GetBlock(Block.CodeWithPart("charged3", 1));
                    Api.World.BlockAccessor.SetBlock(itemblock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);

                    return true;
                }
            }

            // Reached when the block is not inert, the hand is empty, or the held item matches
            // none of the three codes.
            return false;
        }

        // Remove Charge
        public bool TryTake(IPlayer byPlayer)
        {
            // Needs an empty hand and a non-inert block; which item goes into the hand is chosen
            // from the charged segment of the block code.
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Preset to the rift charge; each branch below looks up its own item again.
            Item defaultItem = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:riftcharge"));

            if (!Block.Code.Path.Contains("-inert-") && handSlot.Empty)
            {
                if (Block.Code.Path.Contains("-charged1-"))
                {
                    {
                        defaultItem = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:riftcharge"));

                        if (Api.Side is EnumAppSide.Server)
                        {
                            // Only the server fills the hand with a fresh stack of one; the client
                            // only animates, so the item appears once when the slot syncs.
                            handSlot.Itemstack = new ItemStack(defaultItem, 1); ;
                            handSlot.MarkDirty();
                        }
                      
                        ICoreClientAPI capi = Api as ICoreClientAPI;
                        if (capi != null)
                        {
                            capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);                         
                        }

                        // Each branch turns segment 1 back to inert, so the block will again
                        // accept an item through OnInteract.
                        Block ib = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                        Api.World.BlockAccessor.SetBlock(ib.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);

                        MarkDirty(true);
                    }
                }

                if (Block.Code.Path.Contains("-charged2-"))
                {
                    {
                        defaultItem = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:etherium-normal"));

                        if (Api.Side is EnumAppSide.Server)
                        {
                            handSlot.Itemstack = new ItemStack(defaultItem, 1); ;
                            handSlot.MarkDirty();
                        }

                        ICoreClientAPI capi = Api as ICoreClientAPI;
                        if (capi != null)
                        {
                            capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        Block ib = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                        Api.World.BlockAccessor.SetBlock(ib.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);

                        MarkDirty(true);
                    }
                }

                if (Block.Code.Path.Contains("-charged3-"))
                {
                    {
                        defaultItem = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:chimerite-normal"));

                        if (Api.Side is EnumAppSide.Server)
                        {
                            handSlot.Itemstack = new ItemStack(defaultItem, 1); ;
                            handSlot.MarkDirty();
                        }

                        ICoreClientAPI capi = Api as ICoreClientAPI;
                        if (capi != null)
                        {
                            capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        Block ib = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                        Api.World.BlockAccessor.SetBlock(ib.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);

                        MarkDirty(true);
                    }
                }
            }

            return false;
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        /// <summary>
        /// On removal, every rift the rift system lists close to this block gets a close packet
        /// carrying its id and position.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // An empty rift list ends the method before the loop.
            if (RiftSystem?.nearestRifts?.Length == 0) return;
            for (int i = 0; i < RiftSystem.nearestRifts.Length; i++)
            {
                // Distance is measured to Pos.X, Pos.Y and Pos.Z, the block's integer corner. A
                // rift at (10.5, 64, 11) against a block at (10, 64, 10) is about 1.12 away, so it
                // is closed.
                if (RiftSystem.nearestRifts[i].Position.DistanceTo(Pos.X,Pos.Y,Pos.Z) <= 2.5f)
                {
                    RMHelpers.SendPacketRiftClose(Api.World, RiftSystem.nearestRifts[i].RiftId, 0, RiftSystem.nearestRifts[i].Position.X, RiftSystem.nearestRifts[i].Position.Y, RiftSystem.nearestRifts[i].Position.Z);
                }
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
        }
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// Inert blocks return false and keep the default mesh; charged ones return true, which
        /// skips that mesh so the animated shape is drawn instead.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {


            if (Block.Code.Path.Contains("-inert-"))
            {
                return false;
            }

            return true;

        }

        #region Game Tick Methods

        /// <summary>
        /// Returns while the block is inert but keeps the listener, so the first tick after the
        /// block is charged starts the spin and then unregisters.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            if (Block.Code.Path.Contains("-inert-"))
            {
                return;
            }

            if (Block == null || animUtil == null) return;
            if (Api?.World == null)
            {
                return;
            }

            // Checks the active animations so a spin that is already running is not restarted.
            if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
            {
                animUtil.StartAnimation(new AnimationMetaData()
                {
                    Animation = "spin",
                    Code = "spin",
                    AnimationSpeed = 2f,
                    EaseInSpeed = 100,
                    EaseOutSpeed = 100,
                    Weight = 1,
                    BlendMode = EnumAnimationBlendMode.AddAverage
                });
            }
            UnregisterGameTickListener(listenerid1);
        }
        #endregion
    }

}
