/*
 * Base of the essence providers (obelisk, celestial prism, devouring void, essence nexus): the
 * stored essence pool and the positions of the consumers linked to it by the leyline resonator.
 * A linked consumer draws from the pool through TryConsumeStoredEssence. The pool and the links
 * are saved in the block entity tree, so they survive reloads and reach the clients.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockentity.station
{
    public abstract class BEMSEssenceProviderRM : BlockEntityStationGenericRM
    {
        protected string StoredEssenceCurrentTextOnly { get; } = "blockentity-nexus-storedessencecurrent_rm";
        protected string StoredEssenceMaxTextOnly { get; } = "blockentity-nexus-storedessencemax_rm";
        private const string ConsumerCountKey = "blockentity-essenceprovider-consumercount_rm";
        private const string ConsumerKey = "blockentity-essenceprovider-consumer-";
        private const string LeylineKey = "blockentity-essenceprovider-leylinestation1_rm";

        public int StoredEssenceCurrent { get; set; }
        public int StoredEssenceMax { get; set; } = 10000;

        /// <summary>
        /// The consumers linked to this provider; each of them holds this provider's position.
        /// </summary>
        public List<Vec3i> ConnectedEssenceConsumerPositions { get; set; } = new List<Vec3i>();

        /// <summary>
        /// A station linked to this provider by a leyline (shown in the info box), or null.
        /// </summary>
        public Vec3i LeylineBlockPosConnectedStation1 { get; set; }

        /// <summary>
        /// Adds the consumer at pos to the links; false when it is linked already.
        /// </summary>
        public bool AddConnectedConsumer(BlockPos pos)
        {
            Vec3i consumer = pos.AsVec3i;
            if (ConnectedEssenceConsumerPositions.Contains(consumer)) return false;
            ConnectedEssenceConsumerPositions.Add(consumer);
            return true;
        }

        public void RemoveConnectedConsumer(BlockPos pos)
        {
            ConnectedEssenceConsumerPositions.RemoveAll(p => p == pos.AsVec3i);
        }

        /// <summary>
        /// Server only, all or nothing: takes the amount from the pool when the pool holds it.
        /// </summary>
        public virtual bool TryConsumeStoredEssence(int essenceAmountIn)
        {
            if (Api == null || Api.Side == EnumAppSide.Client || essenceAmountIn <= 0 || StoredEssenceCurrent < essenceAmountIn)
            {
                return false;
            }
            StoredEssenceCurrent -= essenceAmountIn;
            MarkDirty(true);
            return true;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt(StoredEssenceCurrentTextOnly, StoredEssenceCurrent);
            tree.SetInt(StoredEssenceMaxTextOnly, StoredEssenceMax);
            tree.SetInt(ConsumerCountKey, ConnectedEssenceConsumerPositions.Count);
            for (int i = 0; i < ConnectedEssenceConsumerPositions.Count; i++)
            {
                tree.SetVec3i(ConsumerKey + i, ConnectedEssenceConsumerPositions[i]);
            }
            tree.RemoveAttribute(LeylineKey + "X");
            if (LeylineBlockPosConnectedStation1 != null) tree.SetVec3i(LeylineKey, LeylineBlockPosConnectedStation1);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            StoredEssenceCurrent = tree.GetInt(StoredEssenceCurrentTextOnly, StoredEssenceCurrent);
            StoredEssenceMax = tree.GetInt(StoredEssenceMaxTextOnly, StoredEssenceMax);
            ConnectedEssenceConsumerPositions = new List<Vec3i>();
            int count = tree.GetInt(ConsumerCountKey);
            for (int i = 0; i < count; i++)
            {
                Vec3i pos = tree.GetVec3i(ConsumerKey + i);
                if (pos != null) ConnectedEssenceConsumerPositions.Add(pos);
            }
            LeylineBlockPosConnectedStation1 = tree.GetVec3i(LeylineKey);
        }
    }
}
