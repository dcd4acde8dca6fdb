/*
 * Wraps an entity and keeps a trigger-event number in its watched attributes under a fixed key.
 * SetWatchedAttributes resets the number to 0, and GetTriggerEvent reads it back. The other two
 * methods are empty.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;



namespace dravolor.src.system.entities.wipdisabled;

public class SystemEntityTriggerEventsRM
{
    public Entity EntityCore;

    public SystemEntityTriggerEventsRM(Entity entityIn)
    {
        // Regular core entity
        this.EntityCore = entityIn;

    }

    public void SetWatchedAttributes()
    {
        EntityCore.WatchedAttributes.SetInt("entity-watchedattribute-triggerevents_rm", 0);
    }

    public void TriggeredEvent()
    {

    }


    public int GetTriggerEvent()
    {
        return EntityCore.WatchedAttributes.GetInt("entity-watchedattribute-triggerevents_rm");
    }


    protected void AbilityDetonate()
    {

    }

}
