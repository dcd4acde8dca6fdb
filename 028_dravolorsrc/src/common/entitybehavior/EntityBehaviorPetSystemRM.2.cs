/*
 * Keeps track of up to four summoned pets for a player, storing each pet's entity ID and its
 * slot-0 item code in the player's watched attributes so the values persist and sync to the
 * client. On the first server tick while the player is connected, any slot whose entity cannot be
 * found in the world is reset to 0 and "none". Every five seconds of accumulated tick time, slots
 * 2 to 4 are cleared when the player lacks a conjuration attunement core in character slot 7; that
 * check never clears slot 1. A resummon path can rebuild each filled slot as an animated-object
 * entity at the player's position.
 */
using dravolor.src.common.entity.projectile;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.entity.aitask.spell.animateobject;
using Vintagestory.API.Server;
using Vintagestory.API.Config;

namespace dravolor.src.common.entitybehavior
{
    public class EntityBehaviorPetSystemRM : EntityBehavior
    {
        public static string NAME { get; } = "EntityBehaviorPetSystemRM";
        /// <summary>
        /// Null when the behavior is attached to an entity that is not an EntityPlayer; OnGameTick
        /// then returns at once.
        /// </summary>
        protected EntityPlayer Player = null!;
        /// <summary>
        /// Refreshed on every client tick from the entity's API.
        /// </summary>
        private ICoreClientAPI capi = null!;

        //Multi-Slot Pet System Stuff
        protected string PetSlot1EntityIDTextOnly { get; } = "entitybehavior-player-petslot1-entityid_rm";
        protected string PetSlot2EntityIDTextOnly { get; } = "entitybehavior-player-petslot2-entityid_rm";
        protected string PetSlot3EntityIDTextOnly { get; } = "entitybehavior-player-petslot3-entityid_rm";
        protected string PetSlot4EntityIDTextOnly { get; } = "entitybehavior-player-petslot4-entityid_rm";
        /// <summary>
        /// Keys for each slot's item code, which is stored as a string and read back when the pet
        /// is resummoned.
        /// </summary>
        protected string PetSlot1Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot1-slot0itemcode_rm";
        protected string PetSlot2Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot2-slot0itemcode_rm";
        protected string PetSlot3Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot3-slot0itemcode_rm";
        protected string PetSlot4Slot0ItemCodeTextOnly { get; } = "entitybehavior-player-petslot4-slot0itemcode_rm";
        /// <summary>
        /// Each slot's entity ID defaults to 0 when the key is absent, and 0 means the slot is
        /// empty; the setter marks the path dirty so the change is sent to clients.
        /// </summary>
        public long PetSlot1EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot1EntityIDTextOnly, 0L);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot1EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot1EntityIDTextOnly);
            }
        }
        public long PetSlot2EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot2EntityIDTextOnly, 0L);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot2EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot2EntityIDTextOnly);
            }
        }
        public long PetSlot3EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot3EntityIDTextOnly, 0L);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot3EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot3EntityIDTextOnly);
            }
        }
        public long PetSlot4EntityID
        {
            get => entity.WatchedAttributes.GetLong(PetSlot4EntityIDTextOnly, 0L);
            set
            {
                entity.WatchedAttributes.SetLong(PetSlot4EntityIDTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetSlot4EntityIDTextOnly);
            }
        }
        /// <summary>
        /// Item codes default to "none" when unset; the empty-slot reset writes the same "none"
        /// back.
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
        /// Seconds of tick time since the last conjuration-core check; reset to 0 once it reaches
        /// 5.
        /// </summary>
        protected float accum = 0;
        /// <summary>
        /// Instance field, so the stale-slot cleanup runs once per behavior instance on the server,
        /// on the first tick that passes the connection check.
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
        public override void OnGameTick(float deltaTime)
        {
            if (Player == null) return;//if null, stop now.
            base.OnGameTick(deltaTime);
            //client version
            if (entity.World.Side == EnumAppSide.Client)
            {
                capi = entity.Api as ICoreClientAPI;
            }
            else
            {
                // A player who is not in the Playing state skips the rest of the tick, including
                // the timer, so neither the cleanup nor the core check runs for them.
                IServerPlayer serverside = entity.World.PlayerByUid(Player.PlayerUID) as IServerPlayer;
                if (serverside != null && serverside.ConnectionState != EnumClientState.Playing)
                {//make sure we are a connected player specifically for pets and restoration
                    return;//not anymore, stop here.
                }
                if (RunOnFirstLogin)
                {// keep this here as the game boots and unboots too much, resulting in es dead
                    // A stored ID whose entity is not loaded in the world is treated as a dead
                    // pet: the slot is emptied so later code does not refer to it.
                    if (entity.World.GetEntityById(PetSlot1EntityID) == null)
                    {
                        PetSlot1EntityID = 0L;
                        PetSlot1Slot0ItemCode = "none";
                    }
                    if (entity.World.GetEntityById(PetSlot2EntityID) == null)
                    {
                        PetSlot2EntityID = 0L;
                        PetSlot2Slot0ItemCode = "none";
                    }
                    if (entity.World.GetEntityById(PetSlot3EntityID) == null)
                    {
                        PetSlot3EntityID = 0L;
                        PetSlot3Slot0ItemCode = "none";
                    }
                    if (entity.World.GetEntityById(PetSlot4EntityID) == null)
                    {
                        PetSlot4EntityID = 0L;
                        PetSlot4Slot0ItemCode = "none";
                    }
                    RunOnFirstLogin = false;
                }
            }
            // The timer runs on both sides; clients add time too, since only the server branch can
            // return early.
            accum += deltaTime;
            if (accum >= 5f) // every 5 second-ish
            {
                accum = 0f;

                // Slot 1 is left alone here; the extra slots 2 to 4 stay filled only while the
                // core is equipped. The core check runs once per filled slot, so there are up to
                // three inventory reads per interval.
                if (PetSlot2EntityID != 0L && !PlayerHasConjurationCoreEquipped(Player))
                {
                    PetSlot2EntityID = 0L;
                    PetSlot2Slot0ItemCode = "none";
                }
                if (PetSlot3EntityID != 0L && !PlayerHasConjurationCoreEquipped(Player))
                {
                    PetSlot3EntityID = 0L;
                    PetSlot3Slot0ItemCode = "none";
                }
                if (PetSlot4EntityID != 0L && !PlayerHasConjurationCoreEquipped(Player))
                {
                    PetSlot4EntityID = 0L;
                    PetSlot4Slot0ItemCode = "none";
                }
            }
        }
        /// <summary>
        /// Walks the four slots in order and calls the single-slot resummon for each slot with a
        /// nonzero stored ID, passing that ID and the slot's item code.
        /// </summary>
        private void ResummonPetsAfterLogout(EntityPlayer player)
        {
            //resummon attempt.
            if (PetSlot1EntityID != 0L)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot1EntityID, PetSlot1Slot0ItemCode);
            }
            if (PetSlot2EntityID != 0L)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot2EntityID, PetSlot2Slot0ItemCode);
            }
            if (PetSlot3EntityID != 0L)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot3EntityID, PetSlot3Slot0ItemCode);
            }
            if (PetSlot4EntityID != 0L)
            {
                ResummonSpecificPetSlotAfterLogout(player, PetSlot4EntityID, PetSlot4Slot0ItemCode);
            }
        }
        /// <summary>
        /// Creates a new entity from the tier-1 melee animated-object type, sets its
        /// "primaryobject" watched attribute to the stored item code, places it at the player with
        /// matching motion and yaw, and marks it as guarding this player before spawning. If the
        /// type cannot be created as EntitySpellAnimateObjectRM, nothing is spawned.
        /// </summary>
        private void ResummonSpecificPetSlotAfterLogout(EntityPlayer player, long slotinfo, string itemcode)
        {
            // This is a "Full pet" , create it, fill it with data from player to place it.
            EntityProperties etype1 = player.World.GetEntityType(new AssetLocation("dravolor:spellanimateobject-meleeweapon-tier1-normal"));
            EntitySpellAnimateObjectRM proj1 = player.World.ClassRegistry.CreateEntity(etype1) as EntitySpellAnimateObjectRM;

            //At this point the primary object code is empty! So it uses the base of its type. 
            //lets give it some new data if it came from a normal slot.
            if (proj1 != null)
            {
                proj1.WatchedAttributes.SetString("primaryobject", itemcode);

                //we need to place the pet in the player position space in the world so they cant see it spawn
                proj1.Pos.X = player.Pos.X;
                proj1.Pos.Y = player.Pos.Y;
                proj1.Pos.Z = player.Pos.Z;
                proj1.Pos.Motion.X = player.Pos.Motion.X;
                proj1.Pos.Motion.Y = player.Pos.Motion.Y;
                proj1.Pos.Motion.Z = player.Pos.Motion.Z;
                proj1.Pos.Yaw = player.Pos.Yaw;

                // World and ServerPos are set before spawning so the server-side position matches
                // Pos, and PositionBeforeFalling starts at the spawn point.
                proj1.World = player.World;
                proj1.ServerPos.SetFrom(proj1.Pos);
                proj1.PositionBeforeFalling.Set(proj1.Pos.X, proj1.Pos.Y, proj1.Pos.Z);
                proj1.Attributes.SetString("origin", "playerplaced");
                // The guarded entity ID and player UID link the pet to its owner by entity ID and
                // by player UID.
                proj1.WatchedAttributes.SetLong("guardedEntityId", player.EntityId);

                if (player != null)
                {
                    proj1.WatchedAttributes.SetString("guardedPlayerUid", player.PlayerUID);
                }
                player.World.SpawnEntity(proj1);

            }
        }
        /// <summary>
        /// Same server-only chat notification as the magic knowledge behavior: the key is prefixed
        /// with "dravolor:" and translated with Lang.Get before sending.
        /// </summary>
        protected void PlayerMessageGeneric(EntityPlayer playerIn, string additionainfoIn)
        {
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverside = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;

                serverside.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + additionainfoIn), EnumChatType.Notification);
            }
        }
        //conjuration core stuff
        private bool PlayerHasConjurationCoreEquipped(EntityPlayer player)
        {
            // Reads the player's character inventory; index 7 is the slot treated as the offhand
            // here.
            IInventory playerInventory = player.Player.InventoryManager.GetOwnInventory("character");
            bool attuned = false;

            ItemSlot offhand = playerInventory[7];
            // The null-conditional chain yields null for an empty slot or a missing code, so the
            // path test below is skipped rather than throwing.
            string? attunementpath = offhand?.Itemstack?.Collectible?.Code?.Path;
            if (!offhand.Empty)
            {
                // Both substrings must appear: a path like "attunementcore-tier2-conjuration"
                // matches, while an attunement core path without "-conjuration" does not.
                if (attunementpath != null && attunementpath.Contains("attunementcore-") && attunementpath.Contains("-conjuration"))
                {
                    attuned = true;
                }
            }

            return attuned;
        }
    }
}
