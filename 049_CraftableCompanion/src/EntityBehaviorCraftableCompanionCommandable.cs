/*
 * Lets the owning player switch the companion between following and waiting, and builds its status
 * lines in the info text. The wait flag and the followed name live in watched attributes, so a
 * change on the server reaches clients. The guarded player UID or entity id, written by the entity
 * class, decides whom it follows and who may command it. On the server, a task-manager hook blocks
 * every AI task except idle, look-around, open and abandoned while it waits.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Server;
using Vintagestory.API.Client;

namespace CraftableCompanion
{
    public class EntityBehaviorCraftableCompanionCommandable : EntityBehavior
    {
        public EntityBehaviorCraftableCompanionCommandable(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// Stored under "commandSit" in watched attributes; the task filter reads it each time the
        /// task manager asks whether a task may start.
        /// </summary>
        public bool Sit
        {
            get
            {
                return entity.WatchedAttributes.GetBool("commandSit", false);
            }
            set
            {
                entity.WatchedAttributes.SetBool("commandSit", value);
            }
        }

        /// <summary>
        /// Holds the followed entity's display name for the info text. It is empty when no target
        /// resolves, and null only until SetGuardedName has run.
        /// </summary>
        public string GuardedName
        {
            get
            {
                return entity.WatchedAttributes.GetString("guardedName", null);
            }
            set
            {
                entity.WatchedAttributes.SetString("guardedName", value);
            }
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            // If resolving the target throws here, one retry is scheduled 1500 ms later instead of
            // letting Initialize fail.
            try
            {
                SetGuardedName(0f);
            }
            catch
            {
                entity.Api.Event.RegisterCallback(SetGuardedName, 1500);
            }
        }

        /// <summary>
        /// dt is unused; the float parameter only fits the signature RegisterCallback expects.
        /// </summary>
        public void SetGuardedName(float dt)
        {
            Entity target = GetGuardedEntity();
            if (target != null)
            {
                string name = target.GetName();
                GuardedName = name ?? "";
            }
            else
            {
                GuardedName = "";
            }
        }

        /// <summary>
        /// A stored player UID takes precedence over the entity id. If that player is not found,
        /// the ?. yields null rather than falling back to the id.
        /// </summary>
        public Entity GetGuardedEntity()
        {
            string playerUid = entity.WatchedAttributes.GetString("guardedPlayerUid", null);
            if (playerUid != null)
            {
                return entity.World.PlayerByUid(playerUid)?.Entity;
            }
            // Reached only without a player UID; the entity class sets this id to -1 when the
            // companion is abandoned.
            long entityId = entity.WatchedAttributes.GetLong("guardedEntityId", 0L);
            return entity.World.GetEntityById(entityId);
        }

        public override void OnEntitySpawn()
        {
            setupTaskBlocker();
        }

        public override void OnEntityLoaded()
        {
            setupTaskBlocker();
        }

        /// <summary>
        /// Runs on both spawn and load, so fresh companions and ones read from a save both get the
        /// filter; only the server side attaches it.
        /// </summary>
        protected void setupTaskBlocker()
        {
            if (!(entity.Api.Side == EnumAppSide.Server))
            {
                return;
            }
            EntityBehaviorTaskAI aiBehavior = entity.GetBehavior<EntityBehaviorTaskAI>();
            if (aiBehavior == null)
            {
                return;
            }
            // Returning true lets a task start; with Sit false every task is allowed.
            aiBehavior.TaskManager.OnShouldExecuteTask += (IAiTask task) =>
            {
                if (!Sit)
                {
                    return true;
                }
                // While waiting, only idling, looking around, opening and the abandoned behaviour may run
                return task is AiTaskIdle || task is AiTaskLookAround || task is AiTaskCraftableCompanionOpen || task is AiTaskCraftableCompanionAbandoned;
            };
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            // Sneak + right-click without sprint, kept apart from the entity's sprint +
            // right-click light toggle.
            if (byEntity.Controls.Sneak && byEntity.Controls.RightMouseDown && !byEntity.Controls.Sprint)
            {
                var byPlayer = (byEntity as EntityPlayer)?.Player; // To apply cooldown to interaction
                if (byPlayer == null) return;
                // The stamp is shared with the light toggle and revive, so this is ignored within
                // 1500 ms of any of them.
                if (CooldownHelper.IsOnCooldown(byPlayer, 1500)) return;

                // A companion with no stored UID compares against null and rejects every player.
                // The error only appears client-side, where the API cast succeeds.
                if (byPlayer.PlayerUID != entity.WatchedAttributes.GetString("guardedPlayerUid", null))
                {
                    (byEntity.World.Api as ICoreClientAPI)?.TriggerIngameError(this, "notownersit", Lang.Get("craftablecompanion:notownersit"));
                    handled = EnumHandling.PreventSubsequent;
                }
                else
                {
                    Sit = !Sit;
                    entity.World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/companion_mech_idle"), entity, null, true, 32, 1);
                    handled = EnumHandling.PreventSubsequent;
                }
            }
        }

        public override void GetInfoText(StringBuilder infotext)
        {
            base.GetInfoText(infotext);
            if ((entity.WatchedAttributes.GetTreeAttribute("ownedby") == null) && (entity.Alive)) // They fixed the original code such that it was rendered completely useless, now it hides the companion commands information, which was so easy to miss
            {
                infotext.AppendLine(Lang.Get("craftablecompanion:abandonedbyowner"));
            }
            else
            {
                if (Sit)
                    infotext.AppendLine(Lang.Get("Waits"));
                else
                    infotext.AppendLine(Lang.Get("Follows {0}", GuardedName));
            }
            // Missing health keys display as 0.
            ITreeAttribute healthTree = entity.WatchedAttributes.GetTreeAttribute("health");
            if (healthTree != null)
            {
                infotext.AppendLine(Lang.Get("Health: {0:0.##}/{1:0.##}", healthTree.GetFloat("currenthealth", 0f), healthTree.GetFloat("maxhealth", 0f)));
            }
        }

        /// <summary>
        /// Must match the code registered for this behavior in Start.
        /// </summary>
        public override string PropertyName() => "craftablecompanioncommandable";
    }
}
