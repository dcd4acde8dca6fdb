using Vintagestory.API.Common;

namespace InputsLib;

/// <summary>
/// What the listener hands to a handler: the action, its state and, for Active and Hold, how long
/// it has been held.
/// </summary>
public sealed class ActionEventData
{
    public ActionEventData(ActionEventId id, long heldMs)
    {
        Id = id;
        HeldMs = heldMs;
    }

    public ActionEventId Id { get; }

    public EnumEntityAction Action => Id.Action;

    public ActionState State => Id.State;

    public long HeldMs { get; }
}
