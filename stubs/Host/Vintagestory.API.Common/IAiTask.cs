// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>One AI task of an entity: it runs in a slot while it wants to, and a task of higher priority may replace it.</summary>
    public interface IAiTask
    {
        string Id { get; }
        int Slot { get; }
        float Priority { get; }
        float PriorityForCancel { get; }
        bool ShouldExecute();
        void StartExecute();
        bool CanContinueExecute();
        bool ContinueExecute(float dt);
        void FinishExecute(bool cancelled);
    }
}
