/*
 * Extends the typed container with an owner player UID and a linked golem entity id, which
 * together decide which golems may use the chest. Owner and link change only on the server, and
 * each change is marked dirty so clients receive the new values. Both values are stored under
 * fixed tree keys. CanGolemUseChest combines them: an unowned chest is open to every golem, an
 * owned chest only to golems of the same owner, and a set link narrows that to a single golem.
 */
using dravolor.src.common.entity.golem;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity.tool
{
    public class BlockEntityGolemChestRM : BlockEntityGenericTypedContainer
    {
        public static string NAME { get; } = "BlockEntityGolemChestRM";

        /// <summary>
        /// The owner and link are saved under these two tree keys; renaming a key means values
        /// saved under the old name are no longer read.
        /// </summary>
        private const string OWNER_PLAYER_UID_KEY = "golemchestownerplayeruid_rm";

        private const string LINKED_GOLEM_ENTITY_ID_KEY = "golemchestlinkedgolementityid_rm";


        public string OwnerPlayerUID
        {
            get; private set;
        }

        /// <summary>
        /// Zero means no golem is linked: UnlinkGolem resets it to zero, and CanGolemUseChest then
        /// admits any golem of the owner.
        /// </summary>
        public long LinkedGolemEntityID
        {
            get; private set;
        }


        /// <summary>
        /// Sixteen slots in four columns lay out as a 4 by 4 grid.
        /// </summary>
        public BlockEntityGolemChestRM()
        {
            inventoryClassName = "golemchest";
            dialogTitleLangCode = "golemchest-title";
            quantitySlots = 16;
            quantityColumns = 4;
        }

        public override void ToTreeAttributes(ITreeAttribute treeIn)
        {
            base.ToTreeAttributes(treeIn);
            // A null owner is written as an empty string, which loading and the checks treat as
            // unowned.
            treeIn.SetString(OWNER_PLAYER_UID_KEY, OwnerPlayerUID ?? string.Empty);
            treeIn.SetLong(LINKED_GOLEM_ENTITY_ID_KEY, LinkedGolemEntityID);
        }

        public override void FromTreeAttributes(ITreeAttribute treeIn, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(treeIn, worldAccessForResolve);
            // Missing keys load as an empty owner and link 0, the same as an unowned, unlinked
            // chest.
            OwnerPlayerUID = treeIn.GetString(OWNER_PLAYER_UID_KEY, string.Empty);
            LinkedGolemEntityID = treeIn.GetLong(LINKED_GOLEM_ENTITY_ID_KEY, 0L);
        }

        public void AssignOwner(IPlayer playerIn)
        {
            // Returns without a change before the API exists, on the client, or for a null player;
            // otherwise MarkDirty(true) pushes the new owner to clients.
            if (Api == null) return;
            if (Api.Side.IsClient()) return;
            if (playerIn == null) return;
            OwnerPlayerUID = playerIn.PlayerUID;
            MarkDirty(true);
        }

        public bool IsOwner(IPlayer playerIn)
        {
            if (playerIn == null) return false;
            // An unowned chest has no owner, so IsOwner gives false for every player.
            if (string.IsNullOrEmpty(OwnerPlayerUID)) return false;
            return OwnerPlayerUID == playerIn.PlayerUID;
        }

        public void LinkGolem(EntityGolemRM golemIn)
        {
            if (Api == null) return;
            // Same server-only rule as AssignOwner; the golem's EntityId is what CanGolemUseChest
            // compares later.
            if (Api.Side.IsClient()) return;
            if (golemIn == null) return;
            LinkedGolemEntityID = golemIn.EntityId;
            MarkDirty(true);
        }

        public void UnlinkGolem()
        {
            if (Api == null) return;
            if (Api.Side.IsClient()) return;
            LinkedGolemEntityID = 0L;
            MarkDirty(true);
        }

        public bool CanGolemUseChest(EntityGolemRM golemIn)
        {
            // Worked case: a chest owned by A with link 42 admits A's golem with id 42 but rejects
            // id 43 and any golem with no owner; an unowned chest would admit all three.
            if (golemIn == null) return false;
            if (string.IsNullOrEmpty(OwnerPlayerUID)) return true;
            if (string.IsNullOrEmpty(golemIn.OwnerPlayerUID)) return false;
            if (OwnerPlayerUID != golemIn.OwnerPlayerUID) return false;
            if (LinkedGolemEntityID == 0L) return true;
            return LinkedGolemEntityID == golemIn.EntityId;
        }
    }
}
