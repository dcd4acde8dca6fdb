// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Handles a dialogue trigger: the value's handling code, or -1 when not handled.</summary>
    public delegate int DialogueTriggerDelegate(EntityAgent triggeringEntity, string value, JsonObject data);

    /// <summary>One conversation between a player and an NPC: its variables and the NPC's trigger handlers.</summary>
    public class DialogueController
    {
        public ICoreAPI Api;
        public EntityPlayer PlayerEntity;
        public EntityAgent NPCEntity;
        public VariablesModSystem VarSys;
        public event DialogueTriggerDelegate DialogTriggers;

        public DialogueController(ICoreAPI api, EntityPlayer playerEntity, EntityAgent npcEntity)
        {
            Api = api;
            PlayerEntity = playerEntity;
            NPCEntity = npcEntity;
            VarSys = api.ModLoader.GetModSystem<VariablesModSystem>();
        }

        /// <summary>A dialogue component fires a trigger: each handler in turn until one handles it.</summary>
        public int Trigger(EntityAgent triggeringEntity, string value, JsonObject data)
        {
            if (DialogTriggers == null) return -1;
            foreach (DialogueTriggerDelegate handler in DialogTriggers.GetInvocationList())
            {
                int result = handler(triggeringEntity, value, data);
                if (result != -1) return result;
            }
            return -1;
        }
    }
}
