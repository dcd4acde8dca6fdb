/*
 * Mod system that creates the client's shared ActionsListener in StartPre and registers the player
 * behavior class in Start. StartPre runs before Start, so the listener exists before any behavior
 * constructor asks for it. Dispose raises OnDispose for any subscribers.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace InputsLib
{
    public sealed class InputsLibSystem : ModSystem
    {
        public event Action? OnDispose;

        public ActionsListener? ActionsListener { get; private set; }

        public override void StartPre(ICoreAPI api)
        {
            if (api is ICoreClientAPI clientApi)
            {
                // On the server the property stays null.
                ActionsListener = new ActionsListener(clientApi);
            }

            return;
        }

        /// <summary>
        /// The player behavior is client side only; the player entity type lists it.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            if (api.Side == EnumAppSide.Client)
            {
                api.RegisterEntityBehaviorClass("ActionsManagerPlayerBehavior", typeof(ActionsManagerPlayerBehavior));
            }
        }

        public override void Dispose()
        {
            OnDispose?.Invoke();
        }
    }
}
