/*
 * Holds an entity for later setup. Both setup methods have empty bodies, so creating an instance
 * only stores the given entity.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;



namespace dravolor.src.system.entities.wipdisabled;

public class SetupEntityRM
{
    

    public Entity EntityRM;

    public SetupEntityRM(Entity entityMonster)
    {
        this.EntityRM = entityMonster;

    }


    public void InitializeSystems()
    {

    }


    public void SetWatchedAttributes()
    {
        return;
    }



}
