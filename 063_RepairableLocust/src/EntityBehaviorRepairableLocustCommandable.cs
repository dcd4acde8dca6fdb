/*
 * Keeps the locust's sit or follow command and its guarded target's name in watched attributes, so
 * the server and client read the same values. On the server, spawning or loading installs a filter
 * that allows only idle, look-around and come-to-owner tasks while the locust sits. A sneak
 * right-click by the owner toggles sitting, and the info text reports the command, health, passive
 * mode and drill state from the same attributes.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace RepairableLocust
{
    public class EntityBehaviorRepairableLocustCommandable : EntityBehavior
    {
        public EntityBehaviorRepairableLocustCommandable(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// Kept in watched attributes so the task filter on the server and the info text see the
        /// same value.
        /// </summary>
        public bool Sit
        {
            get { return entity.WatchedAttributes.GetBool("commandSit", false); }
            set { entity.WatchedAttributes.SetBool("commandSit", value); }
        }

        public string GuardedName
        {
            get { return entity.WatchedAttributes.GetString("guardedName"); }
            set { entity.WatchedAttributes.SetString("guardedName", value); }
        }
        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            try
            {
                // If looking up the guarded entity throws during initialisation, the lookup is
                // tried again after 1500 ms.
                SetGuardedName(0);
            }catch
            {
                entity.Api.Event.RegisterCallback(SetGuardedName, 1500);
            }
        }
        
        public void SetGuardedName(float dt)
        {
            Entity e = GetGuardedEntity();
            if(e != null)
            {
                string name = e.GetName();
                // A missing name is stored as an empty string, so the follow line then shows no
                // name.
                GuardedName = name == null ? "" : name;
            }
            else GuardedName = "";
        }

        /// <summary>
        /// A stored player uid takes precedence; otherwise the entity id is used, defaulting to 0
        /// when none is stored.
        /// </summary>
        public Entity GetGuardedEntity()
        {
            string guardedPlayer = entity.WatchedAttributes.GetString("guardedPlayerUid", null);
            if(guardedPlayer != null)
            {
                return entity.World.PlayerByUid(guardedPlayer)?.Entity;
            }
            else
            {
                long guardedEntityId = entity.WatchedAttributes.GetLong("guardedEntityId", 0);
                return entity.World.GetEntityById(guardedEntityId);
            }
        }
        
        public override void OnEntitySpawn()
        {
            setupTaskBlocker();       
        }

        public override void OnEntityLoaded()
        {
            setupTaskBlocker();
        }

        protected void setupTaskBlocker()
        {
            // Server Side Only
            if (entity.Api.Side != EnumAppSide.Server) return;
            EntityBehaviorTaskAI taskAi = entity.GetBehavior<EntityBehaviorTaskAI>();
            if (taskAi == null) return;
            // The handler is added on every spawn or load and refuses every other task type only
            // while Sit is true.
            taskAi.TaskManager.OnShouldExecuteTask += task => {
                if (!this.Sit) return true;
                return task is AiTaskIdle || task is AiTaskLookAround || task is AiTaskComeToOwner || task is AiTaskComeToOwnerR;

            };

        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            // Only a sneaking right-click without sprinting toggles the command; other
            // interactions pass through untouched.
            if (byEntity.Controls.Sneak && byEntity.Controls.RightMouseDown && !byEntity.Controls.Sprint)
            {
                IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
                if (byPlayer == null) return;
                
                // A 1500 ms per-player cooldown keeps one held click from toggling the state
                // repeatedly.
                if (CooldownHelper.IsOnCooldown(byPlayer, 1500L))
                    return;
                
                // Non-owners are refused; the error message appears only where the world API is
                // the client API, and the interaction is marked handled either way.
                if(byPlayer.PlayerUID != entity.WatchedAttributes.GetString("guardedPlayerUid", null))
                {
                    (byEntity.World.Api as ICoreClientAPI)?.TriggerIngameError(this, "notownersit", Lang.Get("repairablelocust:notownersit"));
                    handled = EnumHandling.PreventSubsequent;
                    return;
                }
                
                Sit = !Sit;
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/creature/locust/idle"), entity, null, true, 32, 1);
                handled = EnumHandling.PreventSubsequent;
            }
        }
        
        public override void GetInfoText(StringBuilder infotext)
        {
            base.GetInfoText(infotext);
            // When not sitting, the follow line uses the name cached by SetGuardedName.
            if (Sit) infotext.AppendLine(Lang.Get("Waits"));
            else infotext.AppendLine(Lang.Get("Follows {0}", GuardedName));

            ITreeAttribute tree = entity.WatchedAttributes.GetTreeAttribute("health");
            if (tree != null)
            {   
                
                infotext.AppendLine(Lang.Get("Health: {0:0.##}/{1:0.##}", tree.GetFloat("currenthealth"), tree.GetFloat("maxhealth")));
            }
            bool passiveMode = entity.WatchedAttributes.GetBool("passiveMode", false);
            if (passiveMode)
            {
                infotext.AppendLine(Lang.Get("repairablelocust:passivemodeactive"));
            }
            // Durability at zero or less is shown as a broken drill rather than as a number.
            int durability = entity.WatchedAttributes.GetInt("locustdrilldurability", 0);
            if (durability <= 0)
            {
                infotext.AppendLine(Lang.Get("repairablelocust:brokendrill"));
            }
            else
            {
                infotext.AppendLine(Lang.Get("repairablelocust:drillhealth", durability));
            }
        }

        public override string PropertyName() => "repairablelocustcommandable";
    }
}
