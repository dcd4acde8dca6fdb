/*
 * Drives an animated weaving station whose state is the variant segment of its block code.
 * Right-clicking the inert variant with one of three items consumes it on the server and swaps the
 * block to the matching charged variant. TryTake with an empty hand gives the matching item back
 * and returns the block to inert. Charged variants skip the default mesh and play a spin
 * animation, which a 100 ms client tick starts once; the inert variant renders normally and keeps
 * that tick waiting. Removing the block sends a close packet for each nearby rift, and the saved
 * block code and the HasRiftClose flag persist through the tree attributes.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Text;

using dravolor.src.common.extensions;
using dravolor.src.system;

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

        protected ICoreClientAPI capi;

        public ILoadedSound translocatingSound;
        /// <summary>
        /// Fetched in Initialize and again in OnBlockPlaced. OnBlockRemoved walks its nearestRifts
        /// to find rifts to close.
        /// </summary>
        public ModSystemRifts RiftSystem { get; set; }
        private string OldBlockDomain { get; set; }
        private string OldBlockPath { get; set; }






        public static string NAME { get; } = "BlockEntityStationRiftWeaverRM";

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }
        /// <summary>
        /// Persisted in the tree attributes under the HasRiftClose key.
        /// </summary>
        public bool HasRiftClose { get; set; }
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        private long listenerid1 { get; set; }


        public BlockEntityStationRiftWeaverRM()
        {



        }
        public override void Initialize(ICoreAPI api)
        {

            base.Initialize(api);

            capi = api as ICoreClientAPI;

            if (api is ICoreClientAPI client)
            {

            }

            this.RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>(true);

            if (api.World.Side.IsClient())
            {
                float degrees = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("riftweaver", null, null, new Vec3f(0f, degrees, 0f));
                // Polls every 100 ms until the spin animation can be started; see OnClientGameTick
                // for when it stops.
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 100);
            }






        }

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
            HasRiftClose = tree.GetBool("HasRiftClose");
        }

        public bool OnInteract(IPlayer byPlayer)
        {
            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;



            // Only the inert variant can be charged, and each accepted item maps to its own
            // variant: riftcharge to charged1, etherium-normal to charged2 and chimerite-normal to
            // charged3.
            if (Block.Code.Path.Contains("-inert-"))
            {

                if (!activeSlot.Empty)
                {

                    if (activeSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:riftcharge")))
                    {

                        // Only the server consumes the item. The client plays the hand animation,
                        // and both sides swap the block.
                        if (Api.Side == EnumAppSide.Server)
                        {
                            activeSlot.TakeOut(1);
                            activeSlot.MarkDirty();
                        }
                        if (Api is ICoreClientAPI client)
                        {
                            client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        // Segment index 1 of the code path is replaced, so the inert segment
                        // becomes charged1 and the rest of the code is kept.
                        Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("charged1", 1));
                        Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                        MarkDirty(true, null);
                        return true;

                    }
                    else
                    if (activeSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:etherium-normal")))
                    {

                        if (Api.Side == EnumAppSide.Server)
                        {
                            activeSlot.TakeOut(1);
                            activeSlot.MarkDirty();
                        }
                        if (Api is ICoreClientAPI client)
                        {
                            // Unlike the riftcharge branch, the etherium and chimerite branches
                            // also send the spell effect packet from the client.
                            RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");
                            client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("charged2", 1));
                        Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                        return true;

                    }
                    else
                    if (activeSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("dravolor:chimerite-normal")))
                    {

                        if (Api.Side == EnumAppSide.Server)
                        {
                            activeSlot.TakeOut(1);
                            activeSlot.MarkDirty();
                        }
                        if (Api is ICoreClientAPI client)
                        {
                            RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");

                            client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("charged3", 1));
                        Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                        return true;

                    }
                }
            }



            return false;
        }

        public bool TryTake(IPlayer byPlayer)
        {

            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Starts as the riftcharge item, and each branch below reassigns it to the item that
            // matches the current variant.
            Item itemDropped = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:riftcharge"));

            // Taking needs a non-inert variant and an empty hand, because the returned item is
            // written straight into the active slot as a new stack.
            if (!Block.Code.Path.Contains("-inert-") && activeSlot.Empty)
            {
                // Each charged variant gives back the item that produced it in OnInteract, so a
                // charge and a take form a round trip.
                if (Block.Code.Path.Contains("-charged1-"))
                {

                    itemDropped = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:riftcharge"));
                    if (Api.Side == EnumAppSide.Server)
                    {
                        // Only the server places a fresh one-item stack into the empty slot.
                        activeSlot.Itemstack = new ItemStack(itemDropped, 1);
                        activeSlot.MarkDirty();
                    }
                    if (Api is ICoreClientAPI client)
                    {
                        client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    // The block returns to its inert variant, which lets OnInteract charge it
                    // again.
                    Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                    Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                    MarkDirty(true, null);

                }
                // The charged checks are separate ifs rather than an else chain, and each tests
                // its own segment of the code path.
                if (Block.Code.Path.Contains("-charged2-"))
                {

                    itemDropped = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:etherium-normal"));

                    if (Api.Side == EnumAppSide.Server)
                    {
                        activeSlot.Itemstack = new ItemStack(itemDropped, 1);
                        activeSlot.MarkDirty();
                    }
                    if (Api is ICoreClientAPI client)
                    {
                        client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                    Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                    MarkDirty(true, null);
                }
                if (Block.Code.Path.Contains("-charged3-"))
                {
                    itemDropped = byPlayer.Entity.World.GetItem(new AssetLocation("dravolor:chimerite-normal"));
                    if (Api.Side == EnumAppSide.Server)
                    {
                        activeSlot.Itemstack = new ItemStack(itemDropped, 1);
                        activeSlot.MarkDirty();
                    }
                    if (Api is ICoreClientAPI client)
                    {
                        client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("inert", 1));
                    Api.World.BlockAccessor.SetBlock(newBlock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos, null);
                    MarkDirty(true, null);

                }
            }


            return false;
        }


        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);

            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>(true);

        }
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();

            // With an empty rift list the method returns before the loop.
            if (RiftSystem?.nearestRifts?.Length == 0)
            {

                return;
            }

            for (int i = 0; i < RiftSystem.nearestRifts.Length; i++)
            {
                // Distance is measured to the integer block coordinates. For example, a rift 2
                // units away gets closed and one 3 units away does not.
                if (RiftSystem.nearestRifts[i].Position.DistanceTo(
                    Pos.X, Pos.Y, Pos.Z) <= 2.5f)

                {
                    // One close packet is sent for each rift in range, carrying its id, 0 and the
                    // rift's position.
                    RMHelpers.SendPacketRiftClose(Api.World, RiftSystem.nearestRifts[i].RiftId,
                                    0f,
                                    RiftSystem.nearestRifts[i].Position.X,
                                    RiftSystem.nearestRifts[i].Position.Y,
                                    RiftSystem.nearestRifts[i].Position.Z);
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



        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning false lets the default block mesh draw the inert variant. Charged variants
            // return true, so the default mesh is skipped and the animated shape is shown instead.
            if (Block.Code.Path.Contains("-inert-"))
            {
                return false;
            }
            else
            {


                return true;
            }
        }

        private void OnClientGameTick(float dt)
        {

            // Inert blocks return before the unregister call, so the listener stays registered and
            // checks again every 100 ms.
            if (Block.Code.Path.Contains("-inert-"))
            {
                return;
            }

            // Only proceed if this block entity has the required data loaded
            if (Block != null && animUtil != null && Api?.World != null)
            {
                // Started only if spin is not already active, at speed 2 rather than the 0.25 the
                // artifact station uses.
                if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                {
                    animUtil.StartAnimation(new AnimationMetaData()
                    {
                        Animation = "spin",
                        Code = "spin",
                        AnimationSpeed = 2f,
                        EaseInSpeed = 100f,
                        EaseOutSpeed = 100f,
                        Weight = 1f,
                        BlendMode = EnumAnimationBlendMode.AddAverage
                    });
                }
                // Removing the listener after the first start makes the spin a one-time setup for
                // this block entity instance.
                UnregisterGameTickListener(listenerid1);

            }

        }
    }


}
