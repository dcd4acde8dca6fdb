/*
 * Drives a golem's work loop on the server. OnGameTick limits itself to one manager pass every 500
 * ms. Each pass first checks that the golem is alive, not despawning, has a stance and has a valid
 * linked chest. Only then, at most once every 2000 ms, does it dispatch to the routine for the
 * current stance. The two timestamps are the only state, and both are compared against the world's
 * elapsed milliseconds. ClearCurrentTask zeroes the search timestamp so the next pass can dispatch
 * at once.
 */
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.entity.golem;

/// <summary>
/// GolemManagerRM handles task selection and execution for the Golem.
/// </summary>
public class GolemManagerRM
{
    private readonly EntityGolemRM golem;
    
    /// <summary>
    /// Both timestamps start at zero, so the first server tick runs a pass, and the first pass
    /// whose work check succeeds dispatches immediately.
    /// </summary>
    private long nextManagerTickTime;
    private long nextWorkSearchTime;
    
    private const int MANAGER_TICK_DELAY_MILLISECONDS = 500;
    private const int WORK_SEARCH_DELAY_MILLISECONDS = 2000;
    
    public GolemManagerRM(EntityGolemRM golemIn)
    {
        golem = golemIn;
    }

    /// <summary>
    /// Called every tick to update the Golem's work-related AI logic.
    /// </summary>
    public void OnGameTick(float dt)
    {
        if (golem is null)
        {
            return;
        }

        if (golem.Api is null)
        {
            return;
        }

        // Work logic only runs on the server; clients return before the timers are read or
        // changed.
        if (golem.Api.Side.IsClient())
        {
            return;
        }

        var currentTimeInMilliseconds = golem.World.ElapsedMilliseconds;

        if (currentTimeInMilliseconds < nextManagerTickTime)
        {
            return;
        }

        // The next pass is scheduled from the current time rather than from the old deadline, so a
        // late tick pushes later passes back instead of causing catch-up passes.
        nextManagerTickTime = currentTimeInMilliseconds + MANAGER_TICK_DELAY_MILLISECONDS;

        RunManagerTick(currentTimeInMilliseconds);
    }

    private void RunManagerTick(long currentTimeIn)
    {
        // A failed check leaves nextWorkSearchTime unchanged, so once the golem can work again it
        // dispatches on the next pass if the search delay has already run out.
        if (!CanGolemWork())
        {
            return;
        }

        if (currentTimeIn < nextWorkSearchTime)
        {
            return;
        }

        // Example: a dispatch at 1000 ms sets this to 3000; the passes at 1500, 2000 and 2500
        // return above, and the pass at 3000 dispatches again.
        nextWorkSearchTime = currentTimeIn + WORK_SEARCH_DELAY_MILLISECONDS;

        switch (golem.GolemStance)
        {
            case EGolemStanceRM.Farming:
                RunFarmingLogic();
                break;
            
            case EGolemStanceRM.Gathering:
                RunGatheringLogic();
                break;
            
            case EGolemStanceRM.Woodcutting:
                RunWoodcuttingLogic();
                break;
            
            case EGolemStanceRM.Mining:
                RunMiningLogic();
                break;
            
            case EGolemStanceRM.None:
                break;
        }
    }

    private bool CanGolemWork()
    {
        if (!golem.Alive)
        {
            return false;
        }

        if (golem.ShouldDespawn)
        {
            return false;
        }

        if (golem.GolemStance == EGolemStanceRM.None)
        {
            return false;
        }

        if (!golem.HasLinkedChest)
        {
            return false;
        }

        if (!golem.IsLinkedChestValid())
        {
            return false;
        }

        return true;
    }
    
    private void RunFarmingLogic()
    {
        
    }

    private void RunGatheringLogic()
    {
        
    }

    private void RunWoodcuttingLogic()
    {
        
    }

    private void RunMiningLogic()
    {
        
    }

    public void ClearCurrentTask()
    {
        nextWorkSearchTime = 0;
    }
}
