// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Lets players talk to the entity: each conversation gets a dialogue controller, announced by OnControllerCreated.</summary>
    public class EntityBehaviorConversable : EntityBehavior
    {
        public event Action<DialogueController> OnControllerCreated;
        public DialogueController Controller { get; private set; }

        public EntityBehaviorConversable(Entity entity) : base(entity) { }

        public override string PropertyName() => "conversable";

        /// <summary>The player starts talking to the entity.</summary>
        public DialogueController StartConversation(EntityPlayer player)
        {
            Controller = new DialogueController(entity.Api, player, entity as EntityAgent);
            OnControllerCreated?.Invoke(Controller);
            return Controller;
        }
    }
}
