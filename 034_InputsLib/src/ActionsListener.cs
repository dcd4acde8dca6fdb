using System;
using System.Collections.Generic;
using System.Linq;
using InputsLib.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace InputsLib;

/// <summary>
/// Listens to the own player's input actions on the client and raises the subscribed callbacks:
/// Pressed when an action switches on, Active each tick while it stays on, Hold once when it has
/// stayed on for HoldDelayMs, Released when it switches off. A callback returning true, or a
/// suppressed mouse button, keeps the press or release from the game.
/// </summary>
public sealed class ActionsListener
{
    private const int _tickIntervalMs = 20;

    private readonly ICoreClientAPI _api;
    private readonly Dictionary<ActionEventId, List<Func<ActionEventData, bool>>> _subscriptions = [];

    /// <summary>
    /// Actions that are on, with the time they switched on and whether Hold was raised.
    /// </summary>
    private readonly Dictionary<EnumEntityAction, (long pressedAt, bool holdRaised)> _active = [];

    public ActionsListener(ICoreClientAPI api)
    {
        _api = api;
        _api.Input.InWorldAction += OnInWorldAction;
        _api.Event.RegisterGameTickListener(OnTick, _tickIntervalMs);
    }

    public bool SuppressLMB { get; set; }
    public bool SuppressRMB { get; set; }

    public int HoldDelayMs { get; set; } = 500;

    public void Subscribe(ActionEventId eventId, Func<ActionEventData, bool> callback)
    {
        if (!_subscriptions.TryGetValue(eventId, out var callbacks))
        {
            callbacks = [];
            _subscriptions[eventId] = callbacks;
        }

        callbacks.Add(callback);
    }

    private void OnInWorldAction(EnumEntityAction action, bool on, ref EnumHandling handled)
    {
        bool consumed;

        if (on)
        {
            // A key repeat of an action that is already on is no new press.
            if (_active.ContainsKey(action)) return;
            _active[action] = (_api.ElapsedMilliseconds, false);
            consumed = Raise(action, ActionState.Pressed, 0);
        }
        else
        {
            if (!_active.TryGetValue(action, out var state)) return;
            _active.Remove(action);
            consumed = Raise(action, ActionState.Released, _api.ElapsedMilliseconds - state.pressedAt);
        }

        var suppressed = (action == EnumEntityAction.LeftMouseDown && SuppressLMB) ||
                         (action == EnumEntityAction.RightMouseDown && SuppressRMB);

        if (consumed || suppressed)
        {
            handled = EnumHandling.PreventDefault;
        }
    }

    private void OnTick(float dt)
    {
        var now = _api.ElapsedMilliseconds;

        foreach (var (action, state) in _active.ToList())
        {
            var heldMs = now - state.pressedAt;
            Raise(action, ActionState.Active, heldMs);

            if (!state.holdRaised && heldMs >= HoldDelayMs && _active.ContainsKey(action))
            {
                _active[action] = (state.pressedAt, true);
                Raise(action, ActionState.Hold, heldMs);
            }
        }
    }

    /// <summary>
    /// Every subscriber of the action in this state runs; true when one of them handled it.
    /// </summary>
    private bool Raise(EnumEntityAction action, ActionState state, long heldMs)
    {
        var id = new ActionEventId(action, state);
        if (!_subscriptions.TryGetValue(id, out var callbacks)) return false;

        var data = new ActionEventData(id, heldMs);
        var handled = false;

        foreach (var callback in callbacks.ToList())
        {
            try
            {
                handled |= callback(data);
            }
            catch (Exception ex)
            {
                LoggerUtil.Error(_api, this, $"Error while handling action '{action}' ({state}):\n{ex}");
            }
        }

        return handled;
    }
}
