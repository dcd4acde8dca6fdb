/*
 * Base of the essence consumers (arclight furnace, mana distillery, mana vault, gateway core,
 * oculus core and pedestal): the position of the one provider linked to it by the leyline
 * resonator, and the ways to read and draw that provider's essence. The link is saved in the
 * block entity tree.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.common.block.station;
using dravolor.src.system.enums;

namespace dravolor.src.common.blockentity.station
{
    public abstract class BEMSEssenceConsumerRM : BlockEntityStationGenericRM
    {
        private const string ProviderKey = "blockentity-essenceconsumer-connectedprovider_rm";

        /// <summary>
        /// The linked provider's position, or null while unlinked.
        /// </summary>
        public Vec3i ConnectedEssenceProviderPos { get; set; }

        /// <summary>
        /// The station's state as the name of one of its power status enum members; null until the station sets it.
        /// </summary>
        public string PowerStatus { get; set; }
        public int RequiredEssenceAmount { get; set; }
        public string ConnectedNexusType { get; set; } = "none";
        public int CurrentStoredNexusEssence { get; set; }

        /// <summary>
        /// The linked provider's block entity, or null when unlinked or gone.
        /// </summary>
        protected BEMSEssenceProviderRM GetConnectedProvider()
        {
            if (ConnectedEssenceProviderPos == null || Api == null) return null;
            BlockPos pos = new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, Pos.dimension);
            return Api.World.BlockAccessor.GetBlockEntity(pos) as BEMSEssenceProviderRM;
        }

        public int GetConnectedProviderAvailableEssence()
        {
            return GetConnectedProvider()?.StoredEssenceCurrent ?? 0;
        }

        /// <summary>
        /// The kind of essence the provider gives (an ELinkedEssenceProvider name): obelisk
        /// neutral, celestial prism light, devouring void dark, and an essence nexus the kind of
        /// the lacrima it holds.
        /// </summary>
        public string GetConnectedProviderEssenceType()
        {
            BEMSEssenceProviderRM provider = GetConnectedProvider();
            Block block = provider?.Block;
            if (block is BlockStationObeliskRM) return ELinkedEssenceProvider.neutral.ToString();
            if (block is BlockStationCelestialPrismRM) return ELinkedEssenceProvider.light.ToString();
            if (block is BlockStationDevouringVoidRM) return ELinkedEssenceProvider.dark.ToString();
            if (provider is BlockEntityStationEssenceNexusRM nexus)
            {
                ItemSlot slot = nexus.inventory[nexus.SlotEssenceLacrimaInput];
                string path = slot.Empty ? "" : slot.Itemstack.Collectible.Code.Path;
                if (path.Contains(ELinkedEssenceProvider.dark.ToString())) return ELinkedEssenceProvider.dark.ToString();
                if (path.Contains(ELinkedEssenceProvider.light.ToString())) return ELinkedEssenceProvider.light.ToString();
                if (path.Contains(ELinkedEssenceProvider.neutral.ToString())) return ELinkedEssenceProvider.neutral.ToString();
            }
            return ELinkedEssenceProvider.none.ToString();
        }

        /// <summary>
        /// Draws the amount from the linked provider; false when unlinked or the provider holds
        /// less.
        /// </summary>
        public bool TryConsumeEssenceFromConnectedProvider(int essenceAmountIn)
        {
            return GetConnectedProvider()?.TryConsumeStoredEssence(essenceAmountIn) ?? false;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.RemoveAttribute(ProviderKey + "X");
            if (ConnectedEssenceProviderPos != null) tree.SetVec3i(ProviderKey, ConnectedEssenceProviderPos);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            ConnectedEssenceProviderPos = tree.GetVec3i(ProviderKey);
        }
    }
}
