/*
 * Keeps a trigger number for an entity in its watched attributes, which the game syncs to clients,
 * under this class's own key. SetWatchedAttributes writes 0, and GetTriggerEvent returns the
 * stored integer.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;




namespace dravolor.src.system.enums;

public class TriggerEventsRM
{

    public Entity EntityCore;


    public TriggerEventsRM(Entity entityMachine)
    {
        // Regular core entity
        this.EntityCore = entityMachine;

    }


    public void SetWatchedAttributes()
    {
        EntityCore.WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", 0);
    }


    public int GetTriggerEvent()
    {
        return EntityCore.WatchedAttributes.GetInt("event-watchedattribute-trigger_rm");
    }


}
