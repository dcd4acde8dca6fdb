using System;
using Vintagestory.API.Common;

namespace InputsLib;

/// <summary>
/// Marks a method of an IActionsHandler as the handler of one action in one state; the method must
/// match ActionsManagerPlayerBehavior.ActionEventCallbackDelegate.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ActionEventHandlerAttribute : Attribute
{
    public ActionEventHandlerAttribute(EnumEntityAction action, ActionState state)
    {
        Event = new ActionEventId(action, state);
    }

    public ActionEventId Event { get; }
}
