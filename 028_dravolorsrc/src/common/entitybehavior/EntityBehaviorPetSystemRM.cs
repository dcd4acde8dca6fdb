/*
 * Tracks up to four summoned companions for a player in watched attributes, each slot holding an
 * entity id (0 when empty) and a slot-0 item code ('none' when empty). On the server, the first
 * tick that is not held back by the player's connection state clears every slot whose entity no
 * longer exists in the world. Every five seconds of accumulated tick time, slots 2 to 4 are
 * cleared unless the player wears a conjuration attunement core in character slot 7.
 * ResummonPetsAfterLogout spawns a new companion at the player for each filled slot, carrying the
 * stored item code.
 */
using dravolor.src.common.entity.projectile;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public class EntityBehaviorPetSystemRM : EntityBehavior
    {
        public static string NAME { get; } = "EntityBehaviorPetSystemRM";
        /// <summary>
        /// Client API handle, refreshed from the player on every client tick.
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Null when the behaviour is on a non-player entity; OnGameTick then returns at once.
        /// </summary>
        protected EntityPlayer Player;

        /// <summary>
        /// Keys under which each slot is stored in the player's watched attributes; the setters
        /// below write these same paths and mark them dirty so the values sync.
        /// </summary>
        protected string PetSlot1EntityIDTextOnly { get; } = "entitybehavior-player-petslot1-entityid_rm";
        protected string PetSlot2EntityIDTextOnly { get; } = "entitybehavior-player-petslot2-entityid_rm";
        protected string PetSlot3EntityIDTextOnly { get; } = "entitybehavior-player-petslot3-entityid_rm";
        protected string PetSlot4EntityIDTextOnly { get; } = "entitybehavior-player-petslot4-entityid_rm";

        protected string PetSlot1Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot1-slot0itemcode_rm";
        protected string PetSlot2Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot2-slot0itemcode_rm";
        protected string PetSlot3Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot3-slot0itemcode_rm";
        protected string PetSlot4Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot4-slot0itemcode_rm";

        /// <summary>
        /// Reads 0 when unset, which is the empty-slot value that the tick and resummon code test
        /// for.
        /// </summary>
        public long PetSlot1EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot1EntityIDTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot1EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot1EntityIDTextOnly);
            }
        }

        public long PetSlot2EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot2EntityIDTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot2EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot2EntityIDTextOnly);
            }
        }

        public long PetSlot3EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot3EntityIDTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot3EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot3EntityIDTextOnly);
            }
        }

        public long PetSlot4EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot4EntityIDTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot4EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot4EntityIDTextOnly);
            }
        }



        /// <summary>
        /// 'none' is both the default when unset and the value written when a slot is cleared; the
        /// stored code becomes the 'primaryobject' of a resummoned companion.
        /// </summary>
        public string PetSlot1Slot0ItemCode
        {
            get => entity.WatchedAttributes.GetString(PetSlot1Slot0ItemCodeTextOnly, "none");
            set 
            { 
                entity.WatchedAttributes.SetString(PetSlot1Slot0ItemCodeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot1Slot0ItemCodeTextOnly);
            }
        }

        public string PetSlot2Slot0ItemCode
        {
            get => entity.WatchedAttributes.GetString(PetSlot2Slot0ItemCodeTextOnly, "none");
            set
            {
                entity.WatchedAttributes.SetString(PetSlot2Slot0ItemCodeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot2Slot0ItemCodeTextOnly);
            }
        }

        public string PetSlot3Slot0ItemCode
        {
            get => entity.WatchedAttributes.GetString(PetSlot3Slot0ItemCodeTextOnly, "none");
            set
            {
                entity.WatchedAttributes.SetString(PetSlot3Slot0ItemCodeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot3Slot0ItemCodeTextOnly);
            }
        }

        public string PetSlot4Slot0ItemCode
        {
            get => entity.WatchedAttributes.GetString(PetSlot4Slot0ItemCodeTextOnly, "none");
            set
            {
                entity.WatchedAttributes.SetString(PetSlot4Slot0ItemCodeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot4Slot0ItemCodeTextOnly);
            }
        }

        /// <summary>
        /// Per-instance flag, so the slot cleanup runs once per behaviour instance, on the first
        /// server tick that is not held back by the connection-state check.
        /// </summary>
        private bool RunOnFirstLogin = true;

        public EntityBehaviorPetSystemRM(Entity entity) : base(entity)
        {
            Player = entity as EntityPlayer;
        }

        public override string PropertyName()
        {
            return NAME;
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
        }

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        { 
            base.OnEntityReceiveDamage(damageSource, ref damage);
        }

        public override void DidAttack(DamageSource source, EntityAgent targetEntity, ref EnumHandling handled)
        {
            if (targetEntity is EntityPlayer || targetEntity is EntitySpellAnimateObjectRM)
            {
                return;
            }
        }

        /// <summary>
        /// Seconds accumulated across ticks toward the five-second gear check.
        /// </summary>
        protected float accum = 0;

        public override void OnGameTick(float deltaTime)
        {
            if (Player == null)
            {
                return;
            }
            base.OnGameTick(deltaTime);
            

            if (Player.World.Side == EnumAppSide.Client)
            {
                capi = Player.Api as ICoreClientAPI;
            }
            else
            {
                // If the server player is found but not yet Playing, the whole tick is skipped,
                // which also delays the first-login cleanup; if no player is found, the tick
                // continues.
                IServerPlayer playerCheck = Player.World.PlayerByUid(Player.PlayerUID) as IServerPlayer;
                if (playerCheck != null)
                {
                    if (playerCheck.ConnectionState != EnumClientState.Playing)
                    {
                        return;
                    }
                }

                if (RunOnFirstLogin)
                {
                    // A slot whose id does not resolve to an entity in the world is reset to 0 and
                    // 'none', so stale ids do not stay in the slot.
                    if (Player.World.GetEntityById(PetSlot1EntityID) == null)
                    {
                        PetSlot1EntityID = 0;
                        PetSlot1Slot0ItemCode = "none";
                    }

                    if (Player.World.GetEntityById(PetSlot2EntityID) == null)
                    {
                        PetSlot2EntityID = 0;
                        PetSlot2Slot0ItemCode = "none";
                    }

                    if (Player.World.GetEntityById(PetSlot3EntityID) == null)
                    {
                        PetSlot3EntityID = 0;
                        PetSlot3Slot0ItemCode = "none";
                    }

                    if (Player.World.GetEntityById(PetSlot4EntityID) == null)
                    {
                        PetSlot4EntityID = 0;
                        PetSlot4Slot0ItemCode = "none";
                    }

                    RunOnFirstLogin = false;
                }
                

            }


            // Runs on both sides; for example, with 0.5 s deltas the tenth tick brings accum to 5,
            // the check runs and accum restarts from 0, so any time beyond 5 is dropped.
            accum += deltaTime;

            if (accum >= 5f)
            {
                accum = 0f;

                // Slots 2 to 4 need the conjuration core, and each filled one is cleared when the
                // core is missing; slot 1 is not checked here.
                if (PetSlot2EntityID != 0)
                {
                    if (!PlayerHasConjurationCoreEquipped(Player))
                    {
                        PetSlot2EntityID = 0;
                        PetSlot2Slot0ItemCode = "none";
                    }
                }

                if (PetSlot3EntityID != 0)
                {
                    if (!PlayerHasConjurationCoreEquipped(Player))
                    {
                        PetSlot3EntityID = 0;
                        PetSlot3Slot0ItemCode = "none";
                    }
                }

                if (PetSlot4EntityID != 0)
                {
                    if (!PlayerHasConjurationCoreEquipped(Player))
                    {
                        PetSlot4EntityID = 0;
                        PetSlot4Slot0ItemCode = "none";
                    }
                }
            }
        }

        private void ResummonPetsAfterLogout(EntityPlayer player)
        {
            // Empty slots (id 0) are skipped, and the slots are handled in order 1 to 4.
            if (PetSlot1EntityID != 0)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot1EntityID, PetSlot1Slot0ItemCode);
            }

            if (PetSlot2EntityID != 0)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot2EntityID, PetSlot2Slot0ItemCode);
            }

            if (PetSlot3EntityID != 0)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot3EntityID, PetSlot3Slot0ItemCode);
            }

            if (PetSlot4EntityID != 0)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot4EntityID, PetSlot4Slot0ItemCode);
            }
        }

        private void ResummonSpecificPetSlotAfterLogout(EntityPlayer player, long slotinfo, string itemcode)
        {
            // Always creates this one entity type whatever the slot; what it holds comes from the
            // item code written to 'primaryobject'.
            EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellanimateobject-meleeweapon-tier1-normal"));

            EntitySpellAnimateObjectRM animatedObject = player.World.ClassRegistry.CreateEntity(entityType) as EntitySpellAnimateObjectRM;

            // If the created entity is not an EntitySpellAnimateObjectRM, the cast gives null and
            // nothing is spawned.
            if (animatedObject != null)
            {
                animatedObject.WatchedAttributes.SetString("primaryobject", itemcode);

                // SpawnPosition is purposely at player pos so that it is at player the position when the projectile is fired
                animatedObject.Pos.X = player.Pos.X;
                animatedObject.Pos.Y = player.Pos.Y;
                animatedObject.Pos.Z = player.Pos.Z;
                // The player's motion is copied as well, so the companion starts out moving with
                // the player.
                animatedObject.Pos.Motion.X = player.Pos.Motion.X;
                animatedObject.Pos.Motion.Y = player.Pos.Motion.Y;
                animatedObject.Pos.Motion.Z = player.Pos.Motion.Z;


                animatedObject.Pos.Yaw = player.Pos.Yaw;
                animatedObject.World = player.World;
                animatedObject.ServerPos.SetFrom(animatedObject.Pos);
                animatedObject.PositionBeforeFalling.Set(animatedObject.Pos.X, animatedObject.Pos.Y, animatedObject.Pos.Z);
                animatedObject.Attributes.SetString("origin", "playerplaced");
                // The guarded entity id and player uid link the new companion to this player.
                animatedObject.WatchedAttributes.SetLong("guardedEntityId", player.EntityId);

                if (player != null)
                {
                    string OwnerUid = player.PlayerUID;
                    animatedObject.WatchedAttributes.SetString("guardedPlayerUid", OwnerUid);
                }

                player.World.SpawnEntity(animatedObject);
            }
        }

        private void SignalPetAttack(long petSlotEntityID, EntityAgent targetEntity)
        {
            if (entity.World.GetEntityById(petSlotEntityID) is EntityAgent aiAgent && aiAgent.HasBehavior<EntityBehaviorCommandable>())
            {
                if (aiAgent.GetBehavior<EntityBehaviorCommandable>().Sit) return;
            }
        }

        protected void PlayerMessageGeneric(EntityPlayer playerIn, string additionainfoIn)
        {
            // Server only: the text is looked up as 'dravolor:' plus the given key (for
            // example 'foo' becomes 'dravolor:foo') and sent as a notification to the
            // general chat group; the player must resolve to an IServerPlayer, because the result
            // is used directly.
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = (playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer);
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + additionainfoIn),
                                        EnumChatType.Notification);
            }
        }

        private bool PlayerHasConjurationCoreEquipped(EntityPlayer player)
        {
            // Reads the player's 'character' inventory; index 7 is the only slot checked.
            IInventory playerInventory = player.Player.InventoryManager.GetOwnInventory("character");

            bool hasTransfiguration = false;
            ItemSlot lastSlot = playerInventory[7];
            string lastCode = lastSlot?.Itemstack?.Collectible?.Code?.Path;

            if (lastSlot.Empty == false)
            { 
                // Both substrings must appear somewhere in the item code path, in any order; an
                // empty slot or a missing code counts as not equipped.
                if (lastCode != null && lastCode.Contains("attunementcore-") && lastCode.Contains("-conjuration"))
                {
                    hasTransfiguration = true;
                }
            }

            return hasTransfiguration;
        }

    }
}
