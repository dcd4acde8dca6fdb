/*
 * Client-side player behavior that connects item-defined input handlers to the shared
 * ActionsListener and to game hotkeys, and tracks what the local player holds in each hand. When
 * built for the local player, it scans every collectible for an IActionsHandler and reflects over
 * its attributed methods. It subscribes the action callbacks to the listener, then passes the
 * collected hotkeys to the client input API. Each tick it compares the active slot and the stack
 * hashes to detect hand changes, which fires OnDeselected and OnSelected. It then forwards ticks
 * to IOnGameTick items and behaviors and pushes the suppression flags to the listener. Every
 * registered callback runs only for a hand whose current item id equals the id of the handler that
 * registered it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InputsLib.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace InputsLib
{
    public sealed class ActionsManagerPlayerBehavior : EntityBehavior
    {
        /// <summary>
        /// Signature that action methods must match for CreateDelegate to bind them; the results
        /// for the two hands are OR-ed into the value returned to the listener.
        /// </summary>
        public delegate bool ActionEventCallbackDelegate(
            ItemSlot slot,
            EntityPlayer player,
            ActionEventData eventData,
            bool mainHand
        );

        /// <summary>
        /// Signature for hotkey methods; within one hand, the first callback that returns true
        /// stops the remaining callbacks for that hand.
        /// </summary>
        public delegate bool HotkeyEventCallbackDelegate(
            ItemSlot slot,
            EntityPlayer player,
            KeyCombination keyCombination,
            bool mainHand
        );

        /// <summary>
        /// Attribute keys left out of the stack hash, so durability changes from using an item do
        /// not count as a hand change.
        /// </summary>
        private static readonly string[] _itemHashIgnoreAttributes = ["durability"];

        /// <summary>
        /// True only for the client's own player; other player entities skip registration and all
        /// tick work.
        /// </summary>
        private readonly bool _mainPlayer;
        private readonly ICoreClientAPI _api;
        private readonly EntityPlayer _player;

        /// <summary>
        /// Hotkey definitions keyed by hotkey code, keeping the first attribute seen for each code;
        /// filled while handlers are collected and emptied by RegisterHotkeys.
        /// </summary>
        private readonly Dictionary<string, HotkeyEventHandlerAttribute> _hotkeys;

        /// <summary>
        /// Hotkey code to item id to callbacks, so one hotkey code can serve several items with
        /// separate callback lists.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, List<HotkeyEventCallbackDelegate>>> _hotkeysCallbacks;

        private IActionsHandler? _currentMainHandActionHandler;
        private IActionsHandler? _currentOffHandActionHandler;

        /// <summary>
        /// Hashes seen on the previous tick; 0 means an empty hand and is also the value
        /// SetItemChanged writes.
        /// </summary>
        private long _currentMainHandStackItemHash;
        private long _currentOffHandStackItemHash;

        /// <summary>
        /// Starts at -1 so that the first tick sees a slot change for any non-negative slot id.
        /// </summary>
        private int _currentMainHandSlotId;

        public ActionsManagerPlayerBehavior(Entity entity) : base(entity)
        {
            _hotkeys = [];
            _hotkeysCallbacks = [];
            _currentMainHandSlotId = -1;

            // Both checks run before any field is assigned, so building this on a non-player
            // entity or on the server throws at once.
            if (entity is not EntityPlayer player)
            {
                throw new ArgumentException("This behavior should only be applied to player");
            }

            if (entity.Api is not ICoreClientAPI api)
            {
                throw new ArgumentException("This behavior is client side only");
            }

            // The local player is found by comparing the entity's player UID with the client's
            // "playeruid" setting.
            var mainPlayer = (entity as EntityPlayer)?.PlayerUID == api.Settings.String["playeruid"];

            _mainPlayer = mainPlayer;
            _player = player;
            _api = api;
            
            // The listener is only created in the mod system's client StartPre, so a null here
            // throws.
            var system = _api.ModLoader.GetModSystem<InputsLibSystem>(true);
            ActionListener = system.ActionsListener
                             ?? throw new Exception();

            // Order matters: RegisterActionHandlers fills _hotkeys and _hotkeysCallbacks, and
            // RegisterHotkeys consumes them, so swapping the calls would register no hotkeys.
            if (mainPlayer)
            {
                RegisterActionHandlers();
                RegisterHotkeys();
            }
        }

        /// <summary>
        /// Both flags are reset to false whenever a hand change is detected and are copied to the
        /// listener at the end of each local-player tick.
        /// </summary>
        public bool SuppressLMB { get; set; }
        public bool SuppressRMB { get; set; }

        public ActionsListener ActionListener { get; }

        public override string PropertyName() => "ActionsManagerPlayerBehavior";

        public override void OnGameTick(float deltaTime)
        {
            if (!_mainPlayer)
            {
                return;
            }
            
            // The change check runs first, so OnSelected and OnDeselected happen before the newly
            // held item gets its tick.
            CheckIfItemsInHandsChanged();

            // The item itself and then each of its collectible behaviors that implement
            // IOnGameTick are ticked; the main hand passes true and the off hand passes false.
            if (_player.RightHandItemSlot.Itemstack?.Item is IOnGameTick rightHandItem)
            {
                rightHandItem.OnGameTick(_player.RightHandItemSlot, _player, true);
            }

            if (_player.RightHandItemSlot.Itemstack?.Item is not null)
            {
                foreach (var behavior in _player.RightHandItemSlot.Itemstack.Item.CollectibleBehaviors.OfType<IOnGameTick>())
                {
                    behavior.OnGameTick(_player.RightHandItemSlot, _player, true);
                }
            }

            if (_player.LeftHandItemSlot.Itemstack?.Item is IOnGameTick leftHandItem)
            {
                leftHandItem.OnGameTick(_player.LeftHandItemSlot, _player, false);
            }

            if (_player.LeftHandItemSlot.Itemstack?.Item is not null)
            {
                foreach (var behavior in _player.LeftHandItemSlot.Itemstack.Item.CollectibleBehaviors.OfType<IOnGameTick>())
                {
                    behavior.OnGameTick(_player.LeftHandItemSlot, _player, false);
                }
            }

            // Copied after the item ticks, so flags that item code sets during this tick reach the
            // listener in the same tick.
            ActionListener.SuppressLMB = SuppressLMB;
            ActionListener.SuppressRMB = SuppressRMB;
        }

        /// <summary>
        /// Zeroing the stored hash makes the next tick see a change unless that hand is really
        /// empty, since an empty hand also hashes to 0.
        /// </summary>
        public void SetItemChanged(bool mainHand)
        {
            if (mainHand)
            {
                _currentMainHandStackItemHash = 0;
            }
            else
            {
                _currentOffHandStackItemHash = 0;
            }

            return;
        }

        private static long GetItemStackHash(ItemSlot slot) => GetItemStackHash(slot?.Itemstack);

        /// <summary>
        /// Puts the collectible id in the high 32 bits and the attribute hash in the low 32. The
        /// uint cast stops a negative hash from sign-extending over the id: id 5 with hash -1 gives
        /// 0x5_FFFFFFFF. A null stack gives 0.
        /// </summary>
        private static long GetItemStackHash(ItemStack? stack)
        {
            if (stack == null) return 0;

            var itemId = stack.Collectible.Id;

            var attrHash = stack.Attributes.GetHashCode(_itemHashIgnoreAttributes);

            return ((long)itemId << 32) | (uint)attrHash;
        }

        private void RegisterActionHandlers()
        {
            // GetCollectibleInterface returns null when a collectible has no IActionsHandler, and
            // OfType drops those nulls.
            _api.World.Collectibles
                .Select(collectilbe => collectilbe.GetCollectibleInterface<IActionsHandler>())
                .OfType<IActionsHandler>()
                .Foreach((actionHandler) => this.RegisterActionHandler(actionHandler));
        }

        private void RegisterHotkeys()
        {
            // Each hotkey definition is registered whether or not it has callbacks; its name goes
            // through Lang.Get as a translation key.
            foreach (var (code, attr) in _hotkeys)
            {
                _api.Input.RegisterHotKey(
                    code,
                    Lang.Get(attr.HotkeyName),
                    attr.Key,
                    attr.HotkeyType,
                    attr.Alt, attr.Ctrl, attr.Shift
                );
            }

            foreach (var (code, delegatesPerItem) in _hotkeysCallbacks)
            {
                // The lambda captures the inner per-item dictionary, so clearing _hotkeysCallbacks
                // below does not drop the callbacks.
                _api.Input.SetHotKeyHandler(code, keyCombination => HandleHotkeyEvent(delegatesPerItem, keyCombination));
            }

            _hotkeys.Clear();
            _hotkeysCallbacks.Clear();
        }

        private void RegisterActionHandler(IActionsHandler? handler)
        {
            if (handler is null)
            {
                return;
            }

            // Each action callback is subscribed on its own and wrapped with the handler's item
            // id, so it runs only when that item is in a hand.
            var handlers = ActionsManagerPlayerBehavior.CollectHandlers(handler);
            var itemId = handler.ItemId;

            foreach (var (eventId, callbacks) in handlers)
            {
                callbacks.ForEach((callback) =>
                {
                    ActionListener.Subscribe(
                        eventId,
                        (eventData) => HandleActionEvent(eventData, itemId, callback)
                    );
                });
            }

            // Merges into the shared map: the same code and item appends callbacks, a new item
            // adds its list, and a new code creates its per-item map.
            var hotkeysHandlers = CollectHotkeysHandlers(handler);

            foreach (var (code, callbacks) in hotkeysHandlers)
            {
                if (_hotkeysCallbacks.TryGetValue(code, out var delegatesPerItem))
                {
                    if (delegatesPerItem.TryGetValue(itemId, out var delegates))
                    {
                        delegates.AddRange(callbacks);
                    }
                    else
                    {
                        delegatesPerItem[itemId] = callbacks;
                    }
                    continue;
                }

                _hotkeysCallbacks[code] = new Dictionary<int, List<HotkeyEventCallbackDelegate>>()
                {
                    { itemId, callbacks }
                };
            }

            // Runs after all subscriptions and hotkey callbacks are staged, but before
            // RegisterHotkeys passes them to the input API.
            handler.OnRegistered(this, _api);
        }
        
        /// <summary>
        /// Reflects public and non-public instance methods that carry the attribute, including
        /// inherited ones. Only the first attribute on each method is used. A method that cannot
        /// bind to the delegate makes collection throw and stops registration. Several methods on
        /// the same event end up in one list, in reflection order.
        /// </summary>
        private static Dictionary<ActionEventId, List<ActionEventCallbackDelegate>> CollectHandlers(object owner)
        {
            var methods = owner
                .GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where((method) => method.GetCustomAttributes(typeof(ActionEventHandlerAttribute), true).Any());

            var result = new Dictionary<ActionEventId, List<ActionEventCallbackDelegate>>();

            foreach (var method in methods)
            {
                if (method.GetCustomAttributes(typeof(ActionEventHandlerAttribute), true)[0] is not ActionEventHandlerAttribute attr)
                {
                    continue;
                }

                if (Delegate.CreateDelegate(typeof(ActionEventCallbackDelegate), owner, method) is not ActionEventCallbackDelegate callback)
                {
                    throw new InvalidOperationException("Handler should have same signature as 'ActionEventCallbackDelegate' delegate.");
                }

                if (result.TryGetValue(attr.Event, out var callbacks))
                {
                    callbacks.Add(callback);
                }
                else
                {
                    callbacks = [callback];
                    result.Add(attr.Event, callbacks);
                }
            }

            return result;
        }

        /// <summary>
        /// Works like CollectHandlers but groups by hotkey code. It is an instance method because
        /// it also writes the first attribute seen for each code into _hotkeys.
        /// </summary>
        private Dictionary<string, List<HotkeyEventCallbackDelegate>> CollectHotkeysHandlers(object owner)
        {
            var methods = owner
                .GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where((method) => method.GetCustomAttributes(typeof(HotkeyEventHandlerAttribute), true).Any());

            var result = new Dictionary<string, List<HotkeyEventCallbackDelegate>>();

            foreach (var method in methods)
            {
                if (method.GetCustomAttributes(typeof(HotkeyEventHandlerAttribute), true)[0] is not HotkeyEventHandlerAttribute attr)
                {
                    continue;
                }

                if (Delegate.CreateDelegate(typeof(HotkeyEventCallbackDelegate), owner, method) is not HotkeyEventCallbackDelegate callback)
                {
                    throw new InvalidOperationException("Hotkey handler should have same signature as 'HotkeyEventCallbackDelegate' delegate.");
                }

                if (result.TryGetValue(attr.HotkeyCode, out var callbacks))
                {
                    callbacks.Add(callback);
                }
                else
                {
                    callbacks = [callback];
                    result.Add(attr.HotkeyCode, callbacks);
                }

                if (!_hotkeys.ContainsKey(attr.HotkeyCode))
                {
                    _hotkeys[attr.HotkeyCode] = attr;
                }
            }

            return result;
        }

        private bool HandleActionEvent(
            ActionEventData eventData,
            int itemId,
            ActionEventCallbackDelegate callback
        )
        {
            // Stacks with no Item, such as blocks, give -1, the same as an empty hand, so they
            // never match a registered item id.
            var mainHandItemId = _player.RightHandItemSlot.Itemstack?.Item?.Id ?? -1;
            var offHandItemId = _player.LeftHandItemSlot.Itemstack?.Item?.Id ?? -1;

            var mainHandHandled = false;
            var offHandHandled = false;

            // Both hands are checked on their own, so the same item in both hands runs the
            // callback twice. An exception is logged and counts as not handled for that hand.
            if (mainHandItemId == itemId)
            {
                try
                {
                    mainHandHandled = callback(_player.RightHandItemSlot, _player, eventData, true);
                }
                catch (Exception ex)
                {
                    LoggerUtil.Error(_api, this, $"Error while handling action '{eventData.Action}' for item '{_player.RightHandItemSlot.Itemstack?.Collectible?.Code}':\n{ex}");
                }
            }

            if (offHandItemId == itemId)
            {
                try
                {
                    offHandHandled = callback(_player.LeftHandItemSlot, _player, eventData, false);
                }
                catch (Exception ex)
                {
                    LoggerUtil.Error(_api, this, $"Error while handling action '{eventData.Action}' for item '{_player.LeftHandItemSlot.Itemstack?.Collectible?.Code}':\n{ex}");
                }
            }

            return mainHandHandled || offHandHandled;
        }

        private bool HandleHotkeyEvent(
            Dictionary<int, List<HotkeyEventCallbackDelegate>> delegates,
            KeyCombination keyCombination
        )
        {
            var mainHandItemId = _player.RightHandItemSlot.Itemstack?.Item?.Id ?? -1;
            var offHandItemId = _player.LeftHandItemSlot.Itemstack?.Item?.Id ?? -1;

            var mainHandHandled = false;
            var offHandHandled = false;

            // Tries the held item's callbacks in registration order. A throwing callback is logged
            // and the next one is tried. For example, with callbacks [A, B], A returns false and B
            // returns true, so the main hand is handled and the off hand is then tried separately.
            if (delegates.TryGetValue(mainHandItemId, out var delegatesMainHand))
            {
                foreach (var callback in delegatesMainHand)
                {
                    try
                    {
                        if (callback(_player.RightHandItemSlot, _player, keyCombination, true))
                        {
                            mainHandHandled = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.Error(_api, this, $"Error while handling hotkey '{keyCombination}' for item '{_player.RightHandItemSlot.Itemstack?.Collectible?.Code}':\n{ex}");
                    }
                }
            }

            if (delegates.TryGetValue(offHandItemId, out var delegatesOffHand))
            {
                foreach (var callback in delegatesOffHand)
                {
                    try
                    {
                        if (callback(_player.LeftHandItemSlot, _player, keyCombination, false))
                        {
                            offHandHandled = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.Error(_api, this, $"Error while handling hotkey '{keyCombination}' for item '{_player.LeftHandItemSlot.Itemstack?.Collectible?.Code}':\n{ex}");
                    }
                }
            }

            return mainHandHandled || offHandHandled;
        }

        private bool CheckIfItemsInHandsChanged()
        {
            // The active slot index catches hotbar moves between identical stacks, which the
            // hashes alone would miss.
            var slotId = _player.ActiveHandItemSlot.Inventory.GetSlotId(_player.ActiveHandItemSlot);
            
            var currentStackInMainHandItemHash = GetItemStackHash(_player.RightHandItemSlot);
            var currentStackInOffHandItemHash = GetItemStackHash(_player.LeftHandItemSlot);
            
            // Any of the three differences counts as a change and clears both suppression flags.
            var mainHandStackItemChanged = slotId != _currentMainHandSlotId ||
                                           _currentMainHandStackItemHash != currentStackInMainHandItemHash ||
                                           _currentOffHandStackItemHash != currentStackInOffHandItemHash;

            if (mainHandStackItemChanged)
            {
                SuppressLMB = false;
                SuppressRMB = false;
            }

            // The main hand is reprocessed only when its own slot or hash changed, and the stored
            // values are updated only after processing.
            if (mainHandStackItemChanged &&
                (slotId != _currentMainHandSlotId || currentStackInMainHandItemHash != _currentMainHandStackItemHash)
            )
            {
                ProcessMainHandItemChanged();
                _currentMainHandSlotId = slotId;
                _currentMainHandStackItemHash = currentStackInMainHandItemHash;
            }

            // The off hand is reprocessed only when its own hash changed; a slot change alone does
            // not touch it.
            if (mainHandStackItemChanged &&
                currentStackInOffHandItemHash != _currentOffHandStackItemHash
            )
            {
                ProcessOffHandItemChanged();
                _currentOffHandStackItemHash = currentStackInOffHandItemHash;
            }

            // Returns true when nothing changed; OnGameTick ignores the value.
            return !mainHandStackItemChanged;
        }

        private void ProcessMainHandItemChanged()
        {
            // The previous handler is always deselected before the new one is looked up, even when
            // the new stack has no handler.
            _currentMainHandActionHandler?.OnDeselected(_player, true);
            _currentMainHandActionHandler = null;

            var itemInMainHandItemstack = _player.ActiveHandItemSlot.Itemstack;
            // Only an Item that itself implements IActionsHandler is selected; collectible
            // behaviors that implement it get events but no OnSelected call here.
            if (itemInMainHandItemstack?.Item is not IActionsHandler actionHandler)
            {
                return;
            }

            actionHandler.OnSelected(_player.ActiveHandItemSlot, _player, true);
            _currentMainHandActionHandler = actionHandler;
        }

        private void ProcessOffHandItemChanged()
        {
            _currentOffHandActionHandler?.OnDeselected(_player, false);
            _currentOffHandActionHandler = null;

            var itemInOffHandItemstack = _player.LeftHandItemSlot.Itemstack;
            if (itemInOffHandItemstack?.Item is not IActionsHandler actionHandler)
            {
                return;
            }

            actionHandler.OnSelected(_player.LeftHandItemSlot, _player, false);
            _currentOffHandActionHandler = actionHandler;
        }
    }
}
