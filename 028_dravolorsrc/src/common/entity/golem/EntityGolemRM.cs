/*
 * Base class for worker golems. It keeps the owner's player UID, the stance, a linked chest
 * position, the work radius and the upgrade slot count in WatchedAttributes, so values changed on
 * the server reach clients. Every setter acts only on the server, and each change to stance, chest
 * or radius clears the GolemManagerRM's current task. Subclasses supply tier constants, whose
 * radius and slot count serve as defaults when no attribute is stored. Each server tick is
 * forwarded to the manager while the golem is alive and not despawning.
 */
using dravolor.src.common.blockentity.tool;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.golem
{
    public abstract class EntityGolemRM : EntityAgent
    {
        /// <summary>
        /// Built in Initialize on both sides but only ticked on the server. Calls use ?. because
        /// the field is null until Initialize runs.
        /// </summary>
        private GolemManagerRM golemManager;

        public abstract int GolemTier { get; }
        public abstract float GolemMaximumHealth { get; }
        public abstract float GolemBaseMovementSpeed { get; }
        public abstract int GolemBaseWorkRadius { get; }
        public abstract int GolemBaseUpgradeSlotCount { get; }

        // owner and stance accessors
        public string OwnerPlayerUID
        {
            // Empty string when no owner has been assigned; IsOwner treats that as nobody owning
            // the golem.
            get => this.WatchedAttributes.GetString("golemownerplayeruid_rm", string.Empty);
            private set
            {
                // Every setter marks its own path dirty after writing, so the change goes out with
                // the next WatchedAttributes sync.
                this.WatchedAttributes.SetString("golemownerplayeruid_rm", value);
                this.WatchedAttributes.MarkPathDirty("golemownerplayeruid_rm");
            }
        }
        public EGolemStanceRM GolemStance
        {
            // Stored as an int and cast back, so an unset stance reads as enum value 0.
            get => (EGolemStanceRM)this.WatchedAttributes.GetInt("golemstance_rm", 0);
            private set
            {
                this.WatchedAttributes.SetInt("golemstance_rm", (int)value);
                this.WatchedAttributes.MarkPathDirty("golemstance_rm");
            }
        }

        // chest info accessors 
        public bool HasLinkedChest
        {
            // Kept as a separate flag so a chest at 0,0,0 can be told apart from no chest;
            // GetLinkedChestPos checks it first.
            get => this.WatchedAttributes.GetBool("golemlinkedchestset_rm", false);
            private set
            {
                this.WatchedAttributes.SetBool("golemlinkedchestset_rm", value);
                this.WatchedAttributes.MarkPathDirty("golemlinkedchestset_rm");
            }
        }

        // work radius accessors
        public int WorkRadius
        {
            // Falls back to the subclass default when unset, for example 8 for EntityGolemClayRM.
            get => this.WatchedAttributes.GetInt("golemWorkradius_rm", GolemBaseWorkRadius);
            private set
            {
                this.WatchedAttributes.SetInt("golemWorkradius_rm", value);
                this.WatchedAttributes.MarkPathDirty("golemWorkradius_rm");
            }
        }

        // upgrade slot accessors
        public int UpgradeSlotCount
        {
            // Same fallback as the work radius, for example 1 for EntityGolemClayRM.
            get => this.WatchedAttributes.GetInt("golemupgradeslotcount_rm", GolemBaseUpgradeSlotCount);
            private set
            {
                this.WatchedAttributes.SetInt("golemupgradeslotcount_rm", value);
                this.WatchedAttributes.MarkPathDirty("golemupgradeslotcount_rm");
            }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long inChunkIndex3d)
        {
            base.Initialize(properties, api, inChunkIndex3d);

            // golem specific data
            this.golemManager = new GolemManagerRM(this);

            // check if data was set, if not set defaults, in the case the entity was loaded in by vanilla code before we could do it
            // mostly enforcing here to prevent bugs
            if (this.Api.Side.IsServer())
            {
                // Only the server fills in defaults, because WatchedAttributes flow from server to
                // client.
                InitializeGolemAttributes();
            }

        }

        /// <summary>
        /// This method is used to initialzie data if the golem loaded differently, e.g. from /spawnem
        /// </summary>
        private void InitializeGolemAttributes()
        {
            // Each key is written only when missing, so values loaded with a saved golem are kept.
            // Only tier, stance, radius and slot count get defaults; owner and chest stay unset.
            if (!this.WatchedAttributes.HasAttribute("golemtier_rm"))
            {
                this.WatchedAttributes.SetInt("golemtier_rm", GolemTier);
            }

            if (!this.WatchedAttributes.HasAttribute("golemstance_rm"))
            {
                this.WatchedAttributes.SetInt("golemstance_rm", 0);
            }

            if (!this.WatchedAttributes.HasAttribute("golemWorkradius_rm"))
            {
                this.WatchedAttributes.SetInt("golemWorkradius_rm", GolemBaseWorkRadius);
            }

            if (!this.WatchedAttributes.HasAttribute("golemupgradeslotcount_rm"))
            {
                this.WatchedAttributes.SetInt("golemupgradeslotcount_rm", GolemBaseUpgradeSlotCount);
            }

            // All four paths are marked dirty even when nothing was written, so clients receive
            // the full set.
            this.WatchedAttributes.MarkPathDirty("golemtier_rm");
            this.WatchedAttributes.MarkPathDirty("golemstance_rm");
            this.WatchedAttributes.MarkPathDirty("golemWorkradius_rm");
            this.WatchedAttributes.MarkPathDirty("golemupgradeslotcount_rm");
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            // server side logic
            if (this.Api.Side.IsClient())
            {
                return;
            }

            // no logic while dead
            if (!this.Alive)
            {
                return;
            }

            // no logic if despawned
            if (this.ShouldDespawn)
            {
                return;
            }

            // Reached only on the server for a living golem that is not despawning; the base tick
            // above runs in every case.
            this.golemManager?.OnGameTick(dt);
        }

        /// <summary>
        /// Sets the Entity to be owned by a player. Server side.
        /// </summary>
        /// <param name="playerIn"></param>
        public void AssignOwner(IPlayer playerIn)
        {
            // Does nothing on the client or for a null player, leaving any current owner in place.
            // Calling it again replaces the owner.
            if (this.Api.Side.IsClient()) return;
            if (playerIn == null) return;

            this.OwnerPlayerUID = playerIn.PlayerUID;
        }

        /// <summary>
        /// Checks if player is owner. Server side.
        /// </summary>
        /// <param name="playerIn"></param>
        /// <returns></returns>
        public bool IsOwner(IPlayer playerIn)
        {
            if (playerIn == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.OwnerPlayerUID))
            {
                return false;
            }

            // Plain string equality on the UID. The check reads the synced attribute, so it also
            // gives an answer on the client.
            return this.OwnerPlayerUID == playerIn.PlayerUID;
        }

        /// <summary>
        /// Sets the golem stance. Server side.
        /// </summary>
        /// <param name="stanceIn"></param>
        public void SetGolemStance(EGolemStanceRM stanceIn)
        {
            if (this.Api.Side.IsClient()) return;

            // The stance is stored before the manager's task is cleared.
            this.GolemStance = stanceIn;

            // reset within the managers when stance updated
            this.golemManager?.ClearCurrentTask();
        }

        /// <summary>
        /// Link a chest. Server side.
        /// </summary>
        /// <param name="chestPosIn"></param>
        public void LinkChest(BlockPos chestPosIn)
        {
            if (this.Api.Side.IsClient()) return;
            if (chestPosIn == null) return;

            // Position and dimension are stored as four separate ints, and the flag set below lets
            // GetLinkedChestPos read them back. Linking again overwrites the previous chest.
            this.WatchedAttributes.SetInt("golemlinkedchestposX_rm", chestPosIn.X);
            this.WatchedAttributes.SetInt("golemlinkedchestposY_rm", chestPosIn.Y);
            this.WatchedAttributes.SetInt("golemlinkedchestposZ_rm", chestPosIn.Z);
            this.WatchedAttributes.SetInt("golemlinkedchestdimension_rm", chestPosIn.dimension);
            this.HasLinkedChest = true;

            this.WatchedAttributes.MarkPathDirty("golemlinkedchestposX_rm");
            this.WatchedAttributes.MarkPathDirty("golemlinkedchestposY_rm");
            this.WatchedAttributes.MarkPathDirty("golemlinkedchestposZ_rm");
            this.WatchedAttributes.MarkPathDirty("golemlinkedchestdimension_rm");

            // Reset within the managers when a chest is linked
            this.golemManager?.ClearCurrentTask();
        }

        /// <summary>
        /// Unlink a chest. Server side.
        /// </summary>
        public void UnlinkChest()
        {
            if (this.Api.Side.IsClient()) return;

            this.HasLinkedChest = false;
            // The coordinate keys are removed; with HasLinkedChest now false, GetLinkedChestPos
            // returns null before reading them.
            this.WatchedAttributes.RemoveAttribute("golemlinkedchestposX_rm");
            this.WatchedAttributes.RemoveAttribute("golemlinkedchestposY_rm");
            this.WatchedAttributes.RemoveAttribute("golemlinkedchestposZ_rm");
            this.WatchedAttributes.RemoveAttribute("golemlinkedchestdimension_rm");

            // Reset within the managers when a chest is un-linked
            this.golemManager?.ClearCurrentTask();
        }

        /// <summary>
        /// Gets the linked chest position. It may not have one set.
        /// </summary>
        /// <returns></returns>
        public BlockPos GetLinkedChestPos()
        {
            if (!this.HasLinkedChest)
            {
                return null;
            }

            int x = this.WatchedAttributes.GetInt("golemlinkedchestposX_rm", 0);
            int y = this.WatchedAttributes.GetInt("golemlinkedchestposY_rm", 0);
            int z = this.WatchedAttributes.GetInt("golemlinkedchestposZ_rm", 0);
            // A missing dimension key falls back to the golem's current dimension, and missing
            // coordinates fall back to 0.
            int dimension = this.WatchedAttributes.GetInt("golemlinkedchestdimension_rm", this.Pos.Dimension);

            var chestPos = new BlockPos(x, y, z, dimension);

            return chestPos;
        }

        /// <summary>
        /// Gets the linked chest entity. It may not have one set.
        /// </summary>
        /// <returns></returns>
        public BlockEntityGolemChestRM GetLinkedChest()
        {
            if (!this.HasLinkedChest)
            {
                return null;
            }

            BlockPos linkedPos = GetLinkedChestPos();
            if (linkedPos == null)
            {
                return null;
            }

            BlockEntity blockEntity = this.World.BlockAccessor.GetBlockEntity(linkedPos);

            // Null when no block entity stands at that position or it is not a golem chest.
            BlockEntityGolemChestRM chest = blockEntity as BlockEntityGolemChestRM;

            return chest;
        }

        /// <summary>
        /// Gets if the chest is linked, and the linked chest is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsLinkedChestValid()
        {
            var chest = GetLinkedChest();

            if (chest == null)
            {
                return false;
            }

            // The chest itself decides whether this golem may use it.
            if (!chest.CanGolemUseChest(this))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set the work radius, server side.
        /// </summary>
        /// <param name="radiusIn"></param>
        public void SetWorkRadius(int radiusIn)
        {
            if (this.Api.Side.IsClient()) return;

            // radius from the center of the golem
            this.WorkRadius = GameMath.Clamp(radiusIn, 1, 64);

            // Reset within the managers when the radius is updated
            this.golemManager?.ClearCurrentTask();
        }
    }
}
